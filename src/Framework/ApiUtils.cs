/*
 * Builds configuration from optional appsettings.json and then the optional environment file,
 * whose keys override the first, and turns on the Swagger document and UI.
 */
namespace GALREVAN.Framework.ApiUtils;
public static class ApiUtilsExtensions
{
    /// <summary>
    /// Starts from an empty builder, then applies the same two files.
    /// </summary>
    public static IConfigurationBuilder CreateDefaultConfigurationBuilder(this IHostEnvironment env) =>
        new ConfigurationBuilder().CreateDefaultConfigurationBuilder(env);

    public static IConfigurationBuilder CreateDefaultConfigurationBuilder(this IConfigurationBuilder builder, IHostEnvironment env) =>
        builder.SetBasePath(env.ContentRootPath)
            .AddJsonFile("appsettings.json", true)
            .AddJsonFile($"appsettings.{env.EnvironmentName}.json", true);

    public static IApplicationBuilder UseSwaggerConfig(this IApplicationBuilder app, IConfiguration configuration) =>
        app.UseSwagger().UseSwaggerUI();
}

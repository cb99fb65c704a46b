/*
 * Adds optional logging.json, then builds the global Serilog logger from the finished
 * configuration and logs each request.
 */
using Serilog;

namespace GALREVAN.Framework.LoggingConfiguration;
public static class LoggingExtensions
{
    public static IConfigurationBuilder AddLogging(this IConfigurationBuilder builder) => builder.AddJsonFile("logging.json", true);

    public static IApplicationBuilder UseFrameworkLogging(this IApplicationBuilder app, IConfiguration configuration, IHttpContextAccessor contextAccessor)
    {
        // Replaces the process-wide logger, so it affects all later Log calls.
        Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();
        return app.UseSerilogRequestLogging();
    }
}

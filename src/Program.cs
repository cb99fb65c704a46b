/*
 * Boots the web host. Main first installs a global Serilog logger that writes every level to the
 * console, then builds and runs a host. The host layers its configuration from the framework's
 * default builder, logging settings and environment variables, and takes its services and request
 * pipeline from Startup.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Events;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.LoggingConfiguration;

namespace GALREVAN.NotificationService.CustomApis;
public class Program
{
    public static void Main(string[] args)
    {
        Log.Logger = new LoggerConfiguration()
             .Enrich.FromLogContext()
             .WriteTo.Console(LogEventLevel.Verbose, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
             .CreateLogger();
        CreateHostBuilder(args).Build().Run();
    }

    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .ConfigureAppConfiguration((hostingContext, config) =>
            {
                IHostEnvironment env = hostingContext.HostingEnvironment;
                // Environment variables are added last, so they override the same keys from the
                // earlier sources.
                config.CreateDefaultConfigurationBuilder(env)
                .AddLogging()
                .AddEnvironmentVariables();
            })
            .ConfigureWebHostDefaults(webBuilder =>
            {
                webBuilder.UseStartup<Startup>();
            });

}

/*
 * Wires up the notification service. It registers controllers, SignalR, JWT authentication,
 * in-memory Hangfire and singleton data and business services. It then builds the request
 * pipeline, schedules recurring jobs for the configured application id, and maps the controllers
 * and the user notification hub. Startup builds its own configuration for the connection string,
 * Swagger and logging, but the job settings are read from the host configuration injected into
 * Configure.
 */
using Hangfire;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http.Connections;
using Npgsql;
using Serilog;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.ApiUtils.Middlewares;
using GALREVAN.Framework.LoggingConfiguration;
using GALREVAN.Framework.SignalRUtils;
using GALREVAN.NotificationMessaging.Business;
using GALREVAN.NotificationService.Business;
using GALREVAN.NotificationService.BusinessElasticSearch;

namespace GALREVAN.NotificationService.CustomApis;
public class Startup
{
    public Startup(IWebHostEnvironment env)
    {
        IConfigurationBuilder builder = env.CreateDefaultConfigurationBuilder()
            .AddLogging()
            .AddEnvironmentVariables();
        // User secrets are added only in the Development environment.
        if (env.IsDevelopment())
        {
            builder.AddUserSecrets<Startup>();
        }

        Configuration = builder.Build();
    }

    public IConfiguration Configuration { get; }

    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSerilog();
        services.AddHttpContextAccessor();
        services.AddControllers();
        services.AddSwaggerGen();
        services.AddSignalR();
        services.AddAuthentication().AddJwtBearer(options => options.Events = new JwtBearerEvents
        {
            // Browsers can't set headers on WebSockets.
            OnMessageReceived = context =>
            {
                // Only hub requests read the token from the query string. Other requests keep the
                // default Authorization header handling.
                if (context.Request.Path.StartsWithSegments("/hubs"))
                {
                    context.Token = context.Request.Query["access_token"];
                }

                return Task.CompletedTask;
            }
        });
        // With in-memory storage, jobs live only as long as the process, so RunCronJob registers
        // them again at every startup.
        services.AddHangfire(config => config.UseInMemoryStorage());
        services.AddHangfireServer();
        // A single data source, built once from the "Notifications" connection string, is shared
        // for the app's lifetime.
        services.AddSingleton(NpgsqlDataSource.Create(Configuration.GetConnectionString("Notifications")));
        services.AddSingleton<INotificationService, BusinessElasticSearch.NotificationService>();
        services.AddSingleton<IMessagingJobService, MessagingJobService>();
    }

    public void Configure(IApplicationBuilder app,
                          IWebHostEnvironment env,
                          IConfiguration configuration,
                          IHttpContextAccessor contextAccessor,
                          IMessagingJobService notificationJobService,
                          INotificationService notificationService)
    {
        if (env.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }

        app.UseSwaggerConfig(Configuration);
        app.UseFrameworkLogging(Configuration, contextAccessor);
        app.UseAuthenticationMiddleware();
        app.UseSignalRCommonConfig();

        RunCronJob(configuration, notificationJobService, notificationService);

        app.UseEndpoints(endpoints =>
        {
            endpoints.MapControllers();
            endpoints.MapHub<UserNotificationHub>("/hubs/userNotification", options =>
            {
                // Only WebSockets and long polling are accepted, so server-sent events are
                // refused.
                options.Transports = HttpTransportType.WebSockets | HttpTransportType.LongPolling;
            });
        });

        app.ConfigureNotificationEventHandlers();
    }


    private void RunCronJob(IConfiguration configuration, IMessagingJobService notificationJobService, INotificationService notificationService)
    {
        Guid appId = Guid.Empty;
        // A missing or unparsable ApplicationId becomes Guid.Empty, which skips both jobs below.
        if (!Guid.TryParse(configuration["ApplicationId"], out appId))
        {
            appId = Guid.Empty;
        }

        int jobInterval = 0;
        // A missing or non-numeric JobInterval becomes 0, which skips only the send job. The
        // monthly cleanup still runs when the application id is set.
        if (!int.TryParse(configuration["JobInterval"], out jobInterval))
        {
            jobInterval = 0;
        }

        if (appId != Guid.Empty)
        {
            if (jobInterval > 0)
            {
                RecurringJob.AddOrUpdate($"sendNotificationScheduleJob{appId.ToString().Replace("-", "")}", () => notificationJobService.SendAllMessages(appId),
                                              $"*/{jobInterval} * * * *");
            }

            RecurringJob.AddOrUpdate($"clearNotificationScheduleJob{appId.ToString().Replace("-", "")}", () => notificationService.ClearOldNotificationsAsync(appId),
                                            () => Cron.Monthly());
        }
    }
}

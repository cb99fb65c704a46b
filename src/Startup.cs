using System;
using Hangfire;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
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
        if (env.IsDevelopment())
        {
            builder.AddUserSecrets<Startup>();
        }

        Configuration = builder.Build();
    }

    public IConfiguration Configuration { get; }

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
            // Clients fall back to long polling when WebSockets are unavailable.
            endpoints.MapHub<UserNotificationHub>("/hubs/userNotification", options =>
            {
                options.Transports = HttpTransportType.WebSockets | HttpTransportType.LongPolling;
            });
        });

        app.ConfigureNotificationEventHandlers();
    }


    private void RunCronJob(IConfiguration configuration, IMessagingJobService notificationJobService, INotificationService notificationService)
    {
        Guid appId = Guid.Empty;
        if (!Guid.TryParse(configuration["ApplicationId"], out appId))
        {
            appId = Guid.Empty;
        }

        int jobInteval = 0;
        if (!int.TryParse(configuration["JobInterval"], out jobInteval))
        {
            jobInteval = 0;
        }

        // A missing or unparsable ApplicationId leaves Guid.Empty, and then no jobs are
        // registered.
        if (appId != Guid.Empty)
        {
            if (jobInteval > 0)
            {
                // The job id includes the application id without dashes, so each application keeps
                // its own recurring job and a restart updates it instead of adding a duplicate.
                RecurringJob.AddOrUpdate($"sendNotificationScheduleJob{appId.ToString().Replace("-", "")}", () => notificationJobService.SendAllMessages(appId),
                                              $"*/{jobInteval} * * * *");
            }

            DateTime currentTime = DateTime.UtcNow;
            // AddMonths(-2) with day 1 gives the first day of the month two months back; for
            // example, a run in May gives 1 March, and the range ends 31 March.
            DateTime firstDateOfThreeMonthsAgo = new DateTime(currentTime.AddMonths(-2).Year, currentTime.AddMonths(-2).Month, 1);
            // The purge range is computed once, when this method runs, and stored in the job's
            // arguments, so monthly runs keep deleting the same month until the app restarts.
            RecurringJob.AddOrUpdate($"clearNotificationScheduleJob{appId.ToString().Replace("-", "")}", () => notificationService.DeleteManyAsync(appId, new Models.NotificationQueryModel { DateFrom = firstDateOfThreeMonthsAgo, DateTo = firstDateOfThreeMonthsAgo.AddMonths(1).AddDays(-1) }),
                                            () => Cron.Monthly());
        }
    }
}

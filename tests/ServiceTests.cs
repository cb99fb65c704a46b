/*
 * Starts the service host once on a fixed local URL with a fresh application id, then checks the
 * Swagger document, message delivery over the hub and the monthly purge end to end. Sql binds the
 * test's user id as $1 before other values, scoping every query to that test.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Hangfire;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.IdentityModel.Tokens;
using Npgsql;
using Xunit;

namespace GALREVAN.NotificationService.CustomApis;
public class ServiceTests
{
    private const string Url = "http://127.0.0.1:5089";
    private static readonly Guid AppId = Guid.NewGuid();
    private static readonly IServiceProvider Services;
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own user and rows.
    /// </summary>
    private readonly string userId = Guid.NewGuid().ToString();

    static ServiceTests()
    {
        Environment.SetEnvironmentVariable("ApplicationId", AppId.ToString());
        Services = Program.CreateHostBuilder(["--urls", Url]).Start().Services;
    }

    [Fact]
    public async Task ServesSwaggerDocument()
    {
        (await new HttpClient().GetAsync(Url + "/swagger/v1/swagger.json")).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task SendJobDeliversThisApplicationsMessagesToTheirUser()
    {
        IConfiguration bearer = Services.GetRequiredService<IConfiguration>().GetSection("Authentication:Schemes:Bearer");
        // Signs an HS256 token with the first configured key, decoded from base64, carrying the
        // user id as sub and never expiring.
        string token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(bearer["ValidIssuer"], bearer["ValidAudience"],
            new[] { new Claim("sub", userId) }, null, DateTime.MaxValue,
            new SigningCredentials(new SymmetricSecurityKey(Convert.FromBase64String(bearer["SigningKeys:0:Value"])), "HS256")));
        TaskCompletionSource<string> received = new();
        await using HubConnection connection = new HubConnectionBuilder().WithUrl($"{Url}/hubs/userNotification?access_token={token}").Build();
        connection.On<string>("ReceiveNotification", received.SetResult);
        // Connects before inserting and triggering, so the message can't arrive before the handler
        // listens.
        await connection.StartAsync();
        await Sql("INSERT INTO notification (user_id, application_id, message) VALUES ($1, $2, 'mine'), ($1, $3, 'other')", AppId, Guid.NewGuid());

        RecurringJob.TriggerJob("sendNotificationScheduleJob" + AppId.ToString("N"));

        // Passes once only the other application's row is unsent, meaning this application's row
        // was sent.
        await Until("other", "NOT is_sent");
        Assert.Equal("mine", await received.Task.WaitAsync(TimeSpan.FromSeconds(9)));
    }

    [Fact]
    public async Task PurgeJobDeletesThisApplicationsMonthTwoMonthsBack()
    {
        DateTime twoMonthsBack = DateTime.UtcNow.AddMonths(-2);
        DateTime firstDay = new DateTime(twoMonthsBack.Year, twoMonthsBack.Month, 1);
        // The target month's first day and last minute, a row from now, and another application's
        // row on the first day; the last two should survive.
        await Sql("INSERT INTO notification (user_id, application_id, message, created_date) VALUES ($1, $2, 'first day', $3), " +
            "($1, $2, 'last day', $4), ($1, $2, 'this month', now()), ($1, $5, 'other', $3)",
            AppId, firstDay, firstDay.AddMonths(1).AddMinutes(-1), Guid.NewGuid());

        RecurringJob.TriggerJob("clearNotificationScheduleJob" + AppId.ToString("N"));

        await Until("other,this month", "true");
    }

    private async Task Until(string expected, string condition)
    {
        string sql = "SELECT string_agg(message, ',' ORDER BY message) FROM notification WHERE user_id = $1 AND " + condition;
        // Polls up to 300 times, 100 ms apart, about 30 seconds; no matching rows give null, which
        // never equals expected.
        for (int i = 0; i < 300 && !expected.Equals(await Sql(sql)); i++)
        {
            await Task.Delay(100);
        }

        Assert.Equal(expected, await Sql(sql));
    }

    private async Task<object> Sql(string sql, params object[] values)
    {
        await using NpgsqlCommand command = Services.GetRequiredService<NpgsqlDataSource>().CreateCommand(sql);
        foreach (object value in values.Prepend(userId))
        {
            command.Parameters.AddWithValue(value);
        }

        return await command.ExecuteScalarAsync();
    }
}

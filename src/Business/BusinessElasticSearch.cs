// Elasticsearch can't be had here: the PostgreSQL table notification stands in for its index.
using Npgsql;
using GALREVAN.NotificationService.Business;

namespace GALREVAN.NotificationService.BusinessElasticSearch;
/// <summary>
/// Deletes this application's rows whose creation day lies from DateFrom to DateTo inclusive;
/// casting to date lets any time on the DateTo day match. Parameters bind by position, so keep the
/// three adds in this order.
/// </summary>
public class NotificationService(NpgsqlDataSource dataSource) : INotificationService
{
    public async Task DeleteManyAsync(Guid applicationId, Models.NotificationQueryModel query)
    {
        await using NpgsqlCommand command = dataSource.CreateCommand(
            "DELETE FROM notification WHERE application_id = $1 AND created_date::date BETWEEN $2 AND $3");
        command.Parameters.AddWithValue(applicationId);
        command.Parameters.AddWithValue(query.DateFrom);
        command.Parameters.AddWithValue(query.DateTo);
        await command.ExecuteNonQueryAsync();
    }

    public Task ClearOldNotificationsAsync(Guid applicationId)
    {
        DateTime currentTime = DateTime.UtcNow;
        // When the current month is 1, AddMonths(-2) lands in month 11 of the previous year,
        // giving day 1 through day 30 of that month.
        DateTime firstDateOfTwoMonthsAgo = new DateTime(currentTime.AddMonths(-2).Year, currentTime.AddMonths(-2).Month, 1);
        return DeleteManyAsync(applicationId, new Models.NotificationQueryModel { DateFrom = firstDateOfTwoMonthsAgo, DateTo = firstDateOfTwoMonthsAgo.AddMonths(1).AddDays(-1) });
    }
}

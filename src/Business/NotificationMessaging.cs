/*
 * Marks one application's unsent notifications as sent and raises a static event with each user id
 * and message; UPDATE with RETURNING flags and reads them in one statement, so later runs skip
 * them.
 */
using Npgsql;

namespace GALREVAN.NotificationMessaging.Business;
public interface IMessagingJobService
{
    Task SendAllMessages(Guid applicationId);
}

public class MessagingJobService(NpgsqlDataSource dataSource) : IMessagingJobService
{
    // Static: Hangfire makes a new instance for each run.
    public static event Action<string, string> MessageSent;

    public async Task SendAllMessages(Guid applicationId)
    {
        await using NpgsqlCommand command = dataSource.CreateCommand(
            "UPDATE notification SET is_sent = true WHERE application_id = $1 AND NOT is_sent RETURNING user_id, message");
        command.Parameters.AddWithValue(applicationId);
        await using NpgsqlDataReader reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // With no subscriber the rows stay marked sent but go nowhere.
            MessageSent?.Invoke(reader.GetString(0), reader.GetString(1));
        }
    }
}

/*
 * Inclusive day range that DeleteManyAsync uses to pick rows to delete.
 */
namespace GALREVAN.NotificationService.Models;
public class NotificationQueryModel
{
    public DateTime DateFrom { get; set; }

    public DateTime DateTo { get; set; }
}

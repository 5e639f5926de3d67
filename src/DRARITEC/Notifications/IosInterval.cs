/*
 * Repeat setting for iOS pushes, carried in Notification.RepeatTimeIos.
 */
namespace DRARITEC.Notifications
{
    public enum IosInterval
    {
        None,
        Week
    }
}

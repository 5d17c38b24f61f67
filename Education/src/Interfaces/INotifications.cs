/*
 * Contract that reports as a boolean whether notifications are registered.
 */
namespace Education.Interfaces
{
    public interface INotifications
    {
        bool registeredForNotifications();
    }
}

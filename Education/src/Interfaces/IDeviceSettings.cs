/*
 * Contract that reports a frameless flag and a size category and opens settings.
 */
namespace Education.Interfaces
{
    public interface IDeviceSettings
    {
        bool Frameless();
        int SizeCategory();
        void OpenSettings();
    }
}

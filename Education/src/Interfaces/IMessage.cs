/*
 * Contract to show a message as a long or a short alert.
 */
namespace Education.Interfaces
{
    public interface IMessage
    {
        void LongAlert(string message);

        void ShortAlert(string message);
    }
}

/*
 * Declares long and short alert calls, each taking the message text to show.
 */
namespace jalvivo.Interfaces
{
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}

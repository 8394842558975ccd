/*
 * Declares a handler for incoming messages with their sender, a way to add a token, and two
 * AddMessage overloads, one of which also takes a type string.
 */
namespace jalvivo.Interfaces
{
    public interface IFluxShell
    {
        void onMessageReceived(object sender, string msg);
        void AddToken(string token);
        void AddMessage(string message);
        void AddMessage(string message, string type);
    }
}

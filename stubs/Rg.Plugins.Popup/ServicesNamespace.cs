// Stand-in for Rg.Plugins.Popup (not served here): the app only imports the Services namespace,
// so it holds this one empty type to exist.
namespace Rg.Plugins.Popup.Services
{
    internal static class ServicesNamespace
    {
    }
}

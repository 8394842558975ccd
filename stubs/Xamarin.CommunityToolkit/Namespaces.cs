// Stand-in for Xamarin.CommunityToolkit (not served here): the app only imports these namespaces,
// so each holds one empty type to exist.
namespace Xamarin.CommunityToolkit.ObjectModel
{
    internal static class ObjectModelNamespace
    {
    }
}

namespace Xamarin.CommunityToolkit.Markup
{
    internal static class MarkupNamespace
    {
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    internal static class HelpersNamespace
    {
    }
}

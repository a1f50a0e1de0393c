// Stand-in for the namespaces of Xamarin.CommunityToolkit that the code names in using directives but takes no type from.
// A namespace exists in an assembly only through a type in it, so each holds one empty internal class.
namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.Core
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    internal static class NamespaceMarker
    {
    }
}

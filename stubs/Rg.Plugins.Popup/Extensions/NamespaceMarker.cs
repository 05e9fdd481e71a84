// Stands in for the namespace Rg.Plugins.Popup.Extensions of the Rg.Plugins.Popup library. The app
// imports this namespace in several files but calls none of its extension methods, so it holds only
// this marker, which gives the namespace a type to exist by.
namespace Rg.Plugins.Popup.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

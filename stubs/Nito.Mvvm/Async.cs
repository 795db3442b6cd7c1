// Stand-in for Nito.Mvvm.Async, which no registry here serves: the namespace one view model imports; no type of it is called.
namespace Nito.Mvvm.Async
{
    internal static class NamespaceMarker
    {
    }
}

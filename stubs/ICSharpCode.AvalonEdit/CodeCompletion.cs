// Stand-in for AvalonEdit, which no registry here serves: the code-completion namespace that the script editor imports; no type of it is called.
namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    internal static class NamespaceMarker
    {
    }
}

/*
 * Immutable pair of archive extension strings, one for each method kind. Both are set once through
 * the constructor, stored as given without null checks, and exposed read-only.
 */
namespace Privenex.Application.Requests.Methods.Dtos
{
    public class MethodArchiveExtensionsDto
    {
        public MethodArchiveExtensionsDto(
            string method2dArchiveExtension,
            string method3dArchiveExtension)
        {
            Method2dArchiveExtension = method2dArchiveExtension;
            Method3dArchiveExtension = method3dArchiveExtension;
        }

        public string Method2dArchiveExtension { get; }

        public string Method3dArchiveExtension { get; }
    }
}

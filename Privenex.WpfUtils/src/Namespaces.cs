// The parts import these namespaces of Privenex.WpfUtils but call no type of them; each holds one marker so the imports resolve.
namespace Privenex.WpfUtils.Collections { internal static class NamespaceMarker { } }
namespace Privenex.WpfUtils.Commands { internal static class NamespaceMarker { } }
namespace Privenex.WpfUtils.Dtos { internal static class NamespaceMarker { } }
namespace Privenex.WpfUtils.Generic { internal static class NamespaceMarker { } }
namespace Privenex.WpfUtils.Helpers { internal static class NamespaceMarker { } }
namespace Privenex.WpfUtils.Mvvm { internal static class NamespaceMarker { } }
namespace Privenex.WpfUtils.Resources.Shared { internal static class NamespaceMarker { } }

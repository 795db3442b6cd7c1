// The parts import these namespaces of Utils.Wpf.Ui but call no type of them; each holds one marker so the imports resolve.
namespace Utils.Wpf.Ui.ViewModels { internal static class NamespaceMarker { } }
namespace Utils.Wpf.Ui.ViewModels.Dialogs.Common { internal static class NamespaceMarker { } }
namespace Utils.Wpf.Ui.MessageBox { internal static class NamespaceMarker { } }
namespace Utils.Wpf.Ui.Dialogs.Messages { internal static class NamespaceMarker { } }
namespace Utils.Wpf.Ui.Dialogs.ViewModels.Dtos { internal static class NamespaceMarker { } }
namespace Utils.Wpf.Ui.Commands { internal static class NamespaceMarker { } }
namespace Utils.Wpf.Ui.Contracts { internal static class NamespaceMarker { } }
namespace Utils.Wpf.Ui.UiServices { internal static class NamespaceMarker { } }

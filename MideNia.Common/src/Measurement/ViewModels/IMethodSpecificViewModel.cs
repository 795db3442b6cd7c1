using MideNia.Common.Controls.ViewModel;

namespace MideNia.Common.Measurement.ViewModels
{
    /// <summary>
    /// A view model that works on the currently open method.
    /// </summary>
    public interface IMethodSpecificViewModel : IActivatableViewModel
    {
        string MethodId { get; set; }
        bool Is3D { get; set; }
    }
}

using System.Threading.Tasks;

namespace MideNia.Common.Controls.ViewModel
{
    /// <summary>
    /// A view model that is switched on while its view is shown and off when it is left.
    /// </summary>
    public interface IActivatableViewModel
    {
        bool IsActivated { get; set; }
        Task OnActivateAsync();
        Task OnDeactivateAsync();
    }
}

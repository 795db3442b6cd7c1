using System.Collections.Generic;

namespace MideNia.Main.ViewModels
{
    /// <summary>
    /// The home page tiles.
    /// </summary>
    public interface IHomeViewModel
    {
        IEnumerable<MenuItemViewModel> VisibleMenuItems { get; }
    }
}

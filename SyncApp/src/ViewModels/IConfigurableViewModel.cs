/*
 * Contract for view models that load and save their settings through a configuration service.
 */
using SyncApp.Domain.Services;
using Utils.Wpf.Ui.ViewModels;

namespace SyncApp.ViewModels
{
	public interface IConfigurableViewModel
	{
		void LoadConfiguration(IConfigurationService configurationService);
		void SaveConfiguration(IConfigurationService configurationService);
	}
}

/*
 * Hosts the settings pages. It shows the settings view models whose license check passes, sorted
 * by Name, and switches between them one at a time. A selection request records the wanted target
 * and starts a switch under an async lock. Each switch first awaits OnSelectionChangingAsync on
 * the old page and then OnSelectedAsync on the new one. Navigating away and application closing
 * both request null, so the current page is unloaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using MideNia.Common.Commands;
using Nito.Mvvm;
using Prism.Commands;
using Prism.Regions;
using Utils.Logger;
using Privenex.WpfUtils.Tasks;
using Nito.AsyncEx;

namespace MideNia.Settings.ViewModels;

public class SettingsPageViewModel : ISettingsPageViewModel, INavigationAware, INotifyPropertyChanged
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(SettingsPageViewModel));
    private readonly ISettingsViewModel[] _allSettings;
    private ISettingsViewModel _selectedSettings;
    /// <summary>
    /// The most recently requested selection. It can differ from _selectedSettings while a switch
    /// is still waiting for the lock or running.
    /// </summary>
    private ISettingsViewModel _requestedSettings;
    private readonly AsyncLock _selectionLock = new AsyncLock();
        
    public SettingsPageViewModel(
        ISettingsViewModel[] settingsViewModels,
        IApplicationCommands appCommands)
    {
        if(appCommands == null) throw new ArgumentNullException("appCommands");
        _allSettings = settingsViewModels ?? throw new ArgumentNullException("settingsViewModels");
        var appClosingCommand = new DelegateCommand<IDeferralSource>(OnAppClosing);
        // The closing handler runs as part of the shared application-closing command.
        appCommands.AppClosingCommand.RegisterCommand(appClosingCommand);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public IList<ISettingsViewModel> Settings { get; private set; } = new List<ISettingsViewModel>();

    public NotifyTask SelectedSettingsNotifyTask { get; private set; }

    public ISettingsViewModel SelectedSettings
    {
        get { return _selectedSettings; }
        set
        {
            // The check uses the pending request, not the shown selection, so setting the same
            // pending target again does not start a second switch.
            if(value == _requestedSettings)
                return;
            _requestedSettings = value;
            var changeSelectionTask = ChangeSettingsSelection(value);
            // The getter keeps returning the old selection until the switch completes; the
            // NotifyTask reports the switch's progress to bindings.
            SelectedSettingsNotifyTask = NotifyTask.Create(changeSelectionTask).WithLogger(Log);
        }
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        Settings = _allSettings.Where(vm => vm.IsSupportedByLicense()).OrderBy(vm => vm.Name).ToList();
        // With no licensed pages this is null. Because _requestedSettings starts as null, the
        // setter then returns without doing anything.
        SelectedSettings = Settings.FirstOrDefault();
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        SelectedSettings = null;
    }

    private async Task ChangeSettingsSelection(ISettingsViewModel settings)
    {
        using(await _selectionLock.LockAsync())
        {
            // Skips switches that have been overtaken by a newer request. For example, if A and
            // then B are requested quickly, A's task sees that B is now requested and returns, and
            // B's task performs the switch.
            if(settings != _requestedSettings || settings == _selectedSettings)
                return;
            if(_selectedSettings != null)
                await _selectedSettings.OnSelectionChangingAsync().ConfigureAwait(true);
            _selectedSettings = settings;
            // The change is raised before OnSelectedAsync so the new page is shown while it loads.
            OnPropertyChanged(nameof(SelectedSettings));
            if(_selectedSettings != null)
                await _selectedSettings.OnSelectedAsync().ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Exceptions are caught inside this method because an async void method gives its caller no
    /// task to observe.
    /// </summary>
    private async void OnAppClosing(IDeferralSource deferralSource)
    {
        // The deferral stays held until unloading finishes and is released by the using block,
        // whether unloading succeeds or fails.
        using(deferralSource.GetDeferral())
        {
            try
            {
                // The field is written directly instead of the property, so no NotifyTask is
                // created and the switch is awaited under the deferral.
                _requestedSettings = null;
                await ChangeSettingsSelection(null).ConfigureAwait(true);
            }
            catch(Exception ex)
            {
                Log.Error("Failed to unload Settings page.", ex);
            }
        }
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

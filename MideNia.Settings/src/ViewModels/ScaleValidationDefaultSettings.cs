/*
 * Wraps a certified-grid flag and a nested ScaleValidationOptions, created with the mediator and
 * false, as one activatable set of default scale validation settings. Activation and deactivation
 * are passed on to the nested options, and GetDto and UpdateFromDto map both parts to and from a
 * ScaleValidationDefaultSettingsDto.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Options;
using MediatR;

namespace MideNia.Settings.ViewModels;

public class ScaleValidationDefaultSettings : IActivatableViewModel, INotifyPropertyChanged {
    private bool _isActivated;
    private bool _useCertifiedGrid;

    public ScaleValidationDefaultSettings(IMediator mediator) {
        Options = new ScaleValidationOptions(mediator, false);
    }

    public bool IsActivated {
        get => _isActivated;
        set {
            // Returning early on an unchanged value keeps PropertyChanged from firing when nothing
            // changed; UseCertifiedGrid follows the same rule.
            if (_isActivated == value) return;
            _isActivated = value;
            OnPropertyChanged(nameof(IsActivated));
        }
    }

    public bool UseCertifiedGrid {
        get => _useCertifiedGrid;
        set {
            if (_useCertifiedGrid == value) return;
            _useCertifiedGrid = value;
            OnPropertyChanged(nameof(UseCertifiedGrid));
        }
    }

    public ScaleValidationOptions Options { get; }

    public async Task OnActivateAsync() {
        // The nested options finish their own activation before they are flagged as activated;
        // deactivation reverses this order.
        await Options.OnActivateAsync();
        Options.IsActivated = true;
    }

    public async Task OnDeactivateAsync() {
        Options.IsActivated = false;
        await Options.OnDeactivateAsync();
    }

    public ScaleValidationDefaultSettingsDto GetDto() {
        return new ScaleValidationDefaultSettingsDto() {
            UseCertifiedGrid = UseCertifiedGrid,
            Options = Options.CreateDto()
        };
    }

    public void UpdateFromDto(ScaleValidationDefaultSettingsDto dto) {
        // Goes through the property setter, so listeners are notified only if the DTO's flag
        // differs from the current one.
        UseCertifiedGrid = dto.UseCertifiedGrid;
        Options.UpdateFromDto(dto.Options);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

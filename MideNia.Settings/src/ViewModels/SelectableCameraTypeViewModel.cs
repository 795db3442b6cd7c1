/*
 * Pairs a display name and a CameraTypesDto, both fixed at construction, with a selection flag
 * that raises PropertyChanged when it changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privenex.Application.Requests.Cameras.Dtos;

namespace MideNia.Settings.ViewModels;

/// <summary>
/// A viewmodel for a CameraTypeDto that includes a IsSelected property for true/false selection
/// </summary>
public class SelectableCameraTypeViewModel : INotifyPropertyChanged {
    private bool _isSelected;

    public string Name {
        get;
    }

    public CameraTypesDto CameraType {
        get;
    }

    public bool IsSelected {
        get {
            return _isSelected;
        }
        set {
            // Setting the same value again returns early and raises no notification.
            if ( _isSelected == value ) return;
            _isSelected = value;
            OnPropertyChanged();
        }
    }

    // constructor
    public SelectableCameraTypeViewModel( string name, CameraTypesDto cameraType) {
        Name = name;
        CameraType = cameraType;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so IsSelected can call this with no
    /// argument.
    /// </summary>
    protected void OnPropertyChanged( [CallerMemberName] string? propertyName = null ) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/*
 * Holds the ambient-lighting detection options for a settings dialog. The constructor copies them
 * from a DTO into two bindable properties that a view can edit, and GetDto packs the current
 * values into a new DTO. Each setter returns early when the value is unchanged; otherwise it
 * raises PropertyChanged with the property name, so bindings refresh only on real changes. The
 * dialog interface members are implemented explicitly, and OnClosing accepts every close request.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privenex.Application.Requests.Methods.Dtos;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Controls;

public class AmbientDetectionSettingsDialogVm : ICustomDialogViewModel, INotifyPropertyChanged
{
    #region Fields

    private bool _isActive;
    private double _ambientDetectionShutterMs;
    private bool _showCustomCloseButton;
    private string _customCloseButtonText;

    #endregion

    #region Constructors

    /// <summary>
    /// A null dto throws ArgumentNullException. The values go through the setters, but nothing can
    /// subscribe before construction finishes, so no listener receives these first events.
    /// </summary>
    public AmbientDetectionSettingsDialogVm(AmbientDetectionOptionsDto dto)
    {
        if (dto is null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        IsActive = dto.DetectByAmbientLighting;
        AmbientDetectionShutterMs = dto.AmbientDetectionShutterMs;
    }

    #endregion

    #region Properties

    public bool IsActive
    {
        get => _isActive;
        set
        {
            if (_isActive == value)
            {
                return;
            }

            _isActive = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsActive)));
        }
    }

    public double AmbientDetectionShutterMs
    {
        get => _ambientDetectionShutterMs;
        set
        {
            // Doubles are compared exactly: setting 10.0 over 10.0 returns here, while any tiny
            // difference counts as a change and raises the event.
            if (_ambientDetectionShutterMs == value)
            {
                return;
            }

            _ambientDetectionShutterMs = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(AmbientDetectionShutterMs)));
        }
    }

    #endregion

    #region Public and internal methods

    /// <summary>
    /// A new DTO is built on each call, so later edits to this view model leave a DTO returned
    /// earlier unchanged.
    /// </summary>
    public AmbientDetectionOptionsDto GetDto()
    {
        return new AmbientDetectionOptionsDto
        {
            DetectByAmbientLighting = IsActive,
            AmbientDetectionShutterMs = AmbientDetectionShutterMs
        };
    }

    #endregion

    #region Explicitly implemented interfaces

    /// <inheritdoc />
    bool ICustomDialogViewModel.ShowCustomCloseButton
    {
        get => _showCustomCloseButton;
        set
        {
            if (_showCustomCloseButton == value)
            {
                return;
            }

            _showCustomCloseButton = value;
            // The string must match the interface property name, or bindings to
            // ShowCustomCloseButton will not refresh.
            OnPropertyChanged(new PropertyChangedEventArgs("ShowCustomCloseButton"));
        }
    }

    /// <inheritdoc />
    string ICustomDialogViewModel.CustomCloseButtonText
    {
        get => _customCloseButtonText;
        set
        {
            // With ordinal comparison, null equals only null, so changing between null and empty
            // text counts as a change and raises the event.
            if (string.Equals(_customCloseButtonText, value, StringComparison.Ordinal))
            {
                return;
            }

            _customCloseButtonText = value;
            OnPropertyChanged(new PropertyChangedEventArgs("CustomCloseButtonText"));
        }
    }

    /// <inheritdoc />
    IDialogHost ICustomDialogViewModel.DialogHost { get; set; }

    /// <inheritdoc />
    public bool OnClosing(DialogResult result)
    {
        // Returns true for any result, so the dialog always lets itself close.
        return true;
    }

    /// <summary>
    /// NonSerialized on the backing field leaves subscribers out of serialized state.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Protected methods

    /// <summary>
    ///     Raise event related to an changed property
    /// </summary>
    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }

    #endregion
}

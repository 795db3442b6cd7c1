/*
 * Wraps a calibration bar detection settings DTO in bindable properties. The constructor copies
 * the DTO's four values in through the property setters, and GetDto builds a new DTO from the
 * current values. Each setter stores a value and raises PropertyChanged only when it differs from
 * the stored one. During construction no handler can be attached yet, so the null-conditional
 * invoke raises nothing.
 */
using System.ComponentModel;
using Privenex.Application.Requests.Calibration.Dtos;

namespace MideNia.Settings.ViewModels;

public class CalibrationBarDetectionSettingsViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Backing fields start at default values (false, 0.0) until the constructor copies the DTO
    /// values in.
    /// </summary>
    private bool _lightsOnNotOff;
    private double _shutterTimeMs;
    private double _lineSpacing;
    private double _barDiameterOrThickness;

    public CalibrationBarDetectionSettingsViewModel(CalibrationBarDetectionSettingsDto dto)
    {
        LightsOnNotOff = dto.LightsOnNotOff;
        ShutterTimeMs = dto.ShutterTimeMs;
        LineSpacing = dto.LineSpacing;
        BarDiameterOrThickness = dto.BarDiameterOrThickness;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public bool LightsOnNotOff
    {
        get => _lightsOnNotOff;
        set
        {
            if (_lightsOnNotOff == value)
                return;

            _lightsOnNotOff = value;
            OnPropertyChanged(nameof(LightsOnNotOff));
        }
    }

    public double ShutterTimeMs
    {
        get => _shutterTimeMs;
        set
        {
            // The double checks use exact ==, so 0.1 versus 0.1000001 counts as a change; NaN
            // never equals itself, so assigning NaN raises the event every time.
            if (_shutterTimeMs == value)
                return;

            _shutterTimeMs = value;
            OnPropertyChanged(nameof(ShutterTimeMs));
        }
    }

    public double LineSpacing
    {
        get => _lineSpacing;
        set
        {
            if (_lineSpacing == value)
                return;

            _lineSpacing = value;
            OnPropertyChanged(nameof(LineSpacing));
        }
    }

    public double BarDiameterOrThickness
    {
        get => _barDiameterOrThickness;
        set
        {
            if (_barDiameterOrThickness == value)
                return;

            _barDiameterOrThickness = value;
            OnPropertyChanged(nameof(BarDiameterOrThickness));
        }
    }

    /// <summary>
    /// Returns a new DTO on each call, so later edits to this view model do not reach a DTO that
    /// was already returned.
    /// </summary>
    public CalibrationBarDetectionSettingsDto GetDto()
    {
        return new CalibrationBarDetectionSettingsDto
        {
            LightsOnNotOff = LightsOnNotOff,
            ShutterTimeMs = ShutterTimeMs,
            LineSpacing = LineSpacing,
            BarDiameterOrThickness = BarDiameterOrThickness,
        };
    }

    protected void OnPropertyChanged(string propertyName)
    {
        // Sends the property name as given; passing the nameof of the property that changed keeps
        // bindings accurate.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/*
 * Wraps a rod-calibration adjustment settings DTO as a bindable object. The constructor copies the
 * five DTO values into properties, each setter stores a new value and raises PropertyChanged only
 * when it differs from the current one, and GetDto packs the current values back into a new DTO.
 */
namespace MideNia.Settings.ViewModels;

using System.ComponentModel;
using Privenex.Application.Requests.Calibration.Dtos;

public class RodCalibrationAdjustmentSettingsViewModel : INotifyPropertyChanged
{
    private bool _lightsOnNotOff;

    private double _shutterTimeMs;
    private double _lineSpacing;
    private double _barDiameterOrThickness;
    private double _maxRmsError;

    /// <summary>
    /// Values go through the setters rather than the fields, but no handler can be attached yet, so
    /// no events reach anyone during construction.
    /// </summary>
    public RodCalibrationAdjustmentSettingsViewModel(RodCalibrationAdjustmentSettingsDto dto)
    {
        this.LightsOnNotOff = dto.LightsOnNotOff;
        this.ShutterTimeMs = dto.ShutterTimeMs;
        this.LineSpacing = dto.LineSpacing;
        this.BarDiameterOrThickness = dto.BarDiameterOrThickness;
        this.MaxRmsError = dto.MaxRmsError;
    }

    public bool LightsOnNotOff
    {
        get => this._lightsOnNotOff;
        set
        {
            // Assigning the value already held returns here, so no event is raised for a no-op
            // assignment.
            if (this._lightsOnNotOff == value)
            {
                return;
            }

            this._lightsOnNotOff = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(LightsOnNotOff)));
        }
    }

    public double ShutterTimeMs
    {
        get => this._shutterTimeMs;
        set
        {
            // Double equality: NaN never equals itself, so reassigning NaN raises an event every
            // time, while 0.0 and -0.0 compare equal, so switching between them keeps the old
            // value and raises nothing.
            if (this._shutterTimeMs == value)
            {
                return;
            }

            this._shutterTimeMs = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShutterTimeMs)));
        }
    }

    public double LineSpacing
    {
        get => this._lineSpacing;
        set
        {
            if (this._lineSpacing == value)
            {
                return;
            }

            this._lineSpacing = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(LineSpacing)));
        }
    }

    public double BarDiameterOrThickness
    {
        get => this._barDiameterOrThickness;
        set
        {
            if (this._barDiameterOrThickness == value)
            {
                return;
            }

            this._barDiameterOrThickness = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(BarDiameterOrThickness)));
        }
    }

    public double MaxRmsError
    {
        get => this._maxRmsError;
        set
        {
            if (this._maxRmsError == value)
            {
                return;
            }

            this._maxRmsError = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxRmsError)));
        }
    }

    /// <summary>
    /// Each call builds a separate DTO, so later edits to it do not flow back into this object.
    /// </summary>
    public RodCalibrationAdjustmentSettingsDto GetDto()
    {
        return new RodCalibrationAdjustmentSettingsDto()
        {
            LightsOnNotOff = this.LightsOnNotOff,
            ShutterTimeMs = this.ShutterTimeMs,
            LineSpacing = this.LineSpacing,
            BarDiameterOrThickness = this.BarDiameterOrThickness,
            MaxRmsError = this.MaxRmsError,
        };
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// With no subscribers the null-conditional call does nothing.
    /// </summary>
    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        => this.PropertyChanged?.Invoke(this, eventArgs);
}

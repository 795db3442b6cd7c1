/*
 * Holds one detected grid's distance, its error values and its coordinate points as a bindable
 * object. MaxError, ErrorsDescription and IsValid are computed from Errors and have no fields of
 * their own. The Errors setter therefore raises change notifications for all three alongside its
 * own.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MideNia.Calibration.ViewModels.Steps
{
  public class DetectedGridInfo : INotifyPropertyChanged
  {
    #region member variables
    
    private decimal _distance;
    /// <summary>
    /// Starting empty gives usable derived values before any assignment: MaxError 0, an empty
    /// description, and IsValid true.
    /// </summary>
    private double?[] _errors = System.Array.Empty<double?>();
    private IReadOnlyList<CoordinateGridPointsDto> _coordInfos;

    /// <summary>
    /// Keeps the subscribed handlers out of binary serialization of the event's backing field.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion member variables

    #region properties

    public decimal Distance
    {
      get { return _distance; }

      set
      {
        if (_distance.Equals(value)) return;
        _distance = value;
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Distance)));
      }
    }


    public double?[] Errors
    {
      get { return _errors; }

      set
      {
        // Compares array references, so changing elements of the same array in place raises no
        // notification.
        if (Equals(_errors, value)) return;
        _errors = value;
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxError)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(ErrorsDescription)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsValid)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Errors)));
      }
    }

    /// <summary>
    /// Max over nullable values skips nulls, and an empty or all-null array falls back to 0; {0.5,
    /// null, 1.2} gives 1.2.
    /// </summary>
    public double MaxError => Errors.Max() ?? 0.0;

    public string ErrorsDescription
    {
      get
      {
        // Formats with N2 in the current culture and shows a null as "-". {} gives "", {0.5} gives
        // "0.50", and {0.5, null} gives "[0.50; -]".
        return Errors.Length switch
        {
          0 => "",
          1 => Errors[0]?.ToString("N2") ?? "-",
          _ => "[" + string.Join("; ", Errors.Select((item) => item?.ToString("N2") ?? "-")) + "]"
        };
      }
    }

    /// <summary>
    /// Valid only when no entry is null; an empty array counts as valid.
    /// </summary>
    public bool IsValid => Errors.All(error => error != null);

    public IReadOnlyList<CoordinateGridPointsDto> CoordInfos
    {
      get { return _coordInfos; }

      set
      {
        if (Equals(_coordInfos, value)) return;
        _coordInfos = value;
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(CoordInfos)));
      }
    }

    #endregion properties

    #region methods

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      PropertyChanged?.Invoke(this, eventArgs);
    }
    
    #endregion methods
  }
}

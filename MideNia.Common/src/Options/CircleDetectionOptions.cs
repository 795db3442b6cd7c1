/*
 * Holds circle-detection settings as an observable object that a view can bind to and that
 * converts to and from CircleDetectionOptionsDto. Each setter ignores an assignment of an equal
 * value, so change events fire only on real changes. SearchDiameter is computed rather than
 * stored, so the two setters it depends on raise its change notice themselves. CreateFromDto
 * builds a fresh instance through UpdateFromDto, and CreateDto copies the values back out.
 */
using System.ComponentModel;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Options;

public class CircleDetectionOptions : INotifyPropertyChanged
{
    public double CircleDiameter
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;

            // SearchDiameter has no setter of its own, so a change to one of its inputs must
            // announce it here.
            OnPropertyChanged(nameof(SearchDiameter));
            OnPropertyChanged(nameof(CircleDiameter));
        }
    }

    public int SearchDistanceMultiplier
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;

            OnPropertyChanged(nameof(SearchDiameter));
            OnPropertyChanged(nameof(SearchDistanceMultiplier));
        }
    }

    /// <summary>
    /// Example: a CircleDiameter of 10 with a multiplier of 3 gives 30; a multiplier of 0 gives 0
    /// whatever the diameter.
    /// </summary>
    public double SearchDiameter => CircleDiameter * SearchDistanceMultiplier;

    public bool IsSearchDistanceFocused
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(IsSearchDistanceFocused));
        }
    }

    public int CircleTolerancePx
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CircleTolerancePx));
        }
    }

    public bool LowContrast
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(LowContrast));
        }
    }

    public static CircleDetectionOptions CreateFromDto(CircleDetectionOptionsDto dto)
    {
        // The instance has no subscribers yet, so the events raised while copying reach nobody.
        var dtoInterface = new CircleDetectionOptions();
        dtoInterface.UpdateFromDto(dto);
        return dtoInterface;
    }

    /// <summary>
    /// IsSearchDistanceFocused is not copied into the DTO, and UpdateFromDto leaves it untouched.
    /// </summary>
    public CircleDetectionOptionsDto CreateDto() => new()
    {
        CircleDiameter = CircleDiameter,
        SearchDistanceMultiplier = SearchDistanceMultiplier,
        CircleTolerancePx = CircleTolerancePx,
        LowContrast = LowContrast
    };

    /// <summary>
    /// Assigns through the setters, so subscribers hear only about values that differ; when both
    /// diameter and multiplier change, SearchDiameter is announced twice.
    /// </summary>
    public void UpdateFromDto(CircleDetectionOptionsDto dto)
    {
        CircleDiameter = dto.CircleDiameter;
        SearchDistanceMultiplier = dto.SearchDistanceMultiplier;
        CircleTolerancePx = dto.CircleTolerancePx;
        LowContrast = dto.LowContrast;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

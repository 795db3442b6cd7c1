/*
 * Represents one selectable computed quantity, identified by a ComputedValueTypeDto, with a
 * display name and a unit, as an observable item. ValueType and ValueName are fixed at
 * construction, while prefix, unit, averaging flag and selection can change and raise
 * PropertyChanged only when the value differs. Selection has two paths: the IsSelected setter also
 * raises SelectionChanged, while UpdateSelectionWithoutNotification sets the flag and raises only
 * PropertyChanged, so a caller can sync the item without triggering SelectionChanged handlers.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Resources;

namespace MideNia.Common.Options;

public class ComputedQuantityItem : INotifyPropertyChanged
{
    private bool _canBeAveraged;

    private string? _namePrefix;

    private string _unitName;

    private bool _isSelected;

    public ComputedValueTypeDto ValueType { get; }

    /// <summary>
    /// These flags depend only on ValueType, so they never change and raise no notification.
    /// No value type of ComputedValueTypeDto is an advanced value or a curvilinear coordinate.
    /// </summary>
    public bool IsAdvanced => false;

    /// <summary>
    /// True only for the two minimum-width precision types; every other ValueType gives false.
    /// </summary>
    public bool IsPrecision =>
        ValueType is ComputedValueTypeDto.MinWidthPrecisionNormal
            or ComputedValueTypeDto.MinWidthPrecisionEuclidean;

    public bool IsCurvilinearCoordinate => false;

    public bool CanBeAveraged
    {
        get => _canBeAveraged;
        set
        {
            if (_canBeAveraged == value)
            {
                return;
            }

            _canBeAveraged = value;
            OnPropertyChanged();
        }
    }

    public string? NamePrefix
    {
        get => _namePrefix;
        set
        {
            // Ordinal comparison: names that differ only in case count as a change and are
            // announced.
            if (string.Equals(_namePrefix, value, StringComparison.Ordinal))
            {
                return;
            }

            _namePrefix = value;
            OnPropertyChanged();
        }
    }

    public string ValueName { get; }

    public string UnitName
    {
        get => _unitName;
        set
        {
            if (string.Equals(_unitName, value, StringComparison.Ordinal))
            {
                return;
            }

            _unitName = value;
            OnPropertyChanged();
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
            {
                return;
            }

            _isSelected = value;
            OnPropertyChanged();
            // Raised after PropertyChanged, and only when the value actually changed.
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public ComputedQuantityItem(
        ComputedValueTypeDto valueType,
        string valueName,
        string unitName)
    {
        // A null, empty or whitespace-only name is rejected; the unit may be empty but not null.
        if (string.IsNullOrWhiteSpace(valueName))
        {
            throw new ArgumentException(Strings.ValueNullOrWhitespace, nameof(valueName));
        }

        ValueType = valueType;
        ValueName = valueName;
        // Goes through the setter; no handler can be attached yet, so the event it raises reaches
        // nobody.
        UnitName = unitName ?? throw new ArgumentNullException(nameof(unitName));
    }

    public event EventHandler? SelectionChanged;

    public void UpdateSelectionWithoutNotification(bool isSelected)
    {
        // There is no equality check here, so PropertyChanged fires even when the value is
        // unchanged.
        _isSelected = isSelected;
        OnPropertyChanged(nameof(IsSelected));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/*
 * Describes one wizard step: a display name and a view name fixed at construction, plus an icon,
 * an order number and a selection flag that raise change notifications. Equality, hashing and the
 * == and != operators depend only on RegisteredViewName. Two instances for the same view therefore
 * count as the same step in comparisons, in Array.IndexOf and in hashed collections.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MaterialDesignThemes.Wpf;

namespace MideNia.Common.Wizard
{
    public class WizardStepInfo : IEquatable<WizardStepInfo>, INotifyPropertyChanged
    {
        private PackIconKind _iconKind;
        private int _orderNumber;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both names are required, so equality and hashing never see a null RegisteredViewName.
        /// </summary>
        public WizardStepInfo(string displayName, string registeredViewName)
        {
            DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
            RegisteredViewName = registeredViewName ?? throw new ArgumentNullException(nameof(registeredViewName));
        }

        public string DisplayName { get; }
        public string RegisteredViewName { get; }

        public PackIconKind IconKind
        {
            get => _iconKind;
            set
            {
                if (_iconKind == value) return;
                _iconKind = value;
                NotifyPropertyChanged();
            }
        }

        public int OrderNumber
        {
            get => _orderNumber;
            set
            {
                if (_orderNumber == value) return;
                _orderNumber = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                NotifyPropertyChanged();
            }
        }

        public bool Equals(WizardStepInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The comparison is ordinal and ignores DisplayName and every other property.
            return string.Equals(RegisteredViewName, other.RegisteredViewName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so an instance of a derived type never equals a
            // base-type instance through this overload.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((WizardStepInfo) obj);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals, because only RegisteredViewName takes part. The constructor
            // guarantees it is not null.
            return RegisteredViewName.GetHashCode();
        }

        public static bool operator ==(WizardStepInfo left, WizardStepInfo right)
        {
            // The static object.Equals treats two nulls as equal and null against an instance as
            // unequal. Otherwise it calls the Equals override.
            return Equals(left, right);
        }

        public static bool operator !=(WizardStepInfo left, WizardStepInfo right)
        {
            return !Equals(left, right);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"WizardStepInfo: DisplayName={DisplayName}";
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Holds the editable settings for a method computation and raises PropertyChanged when one of them
 * changes, so bound views stay current. UpdateFromDto copies values in from a
 * MethodComputationOptionsDto, and CreateDto builds a new one back out. Between the two, the DTO's
 * single signed lost-search period maps to the separate flag and period kept here. Each search
 * distance is stored in pixels and also exposed as a power-of-two exponent computed from it, so
 * setting either form notifies both names.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using MideNia.Common.Resources;

namespace MideNia.Common.Options
{
    public class MethodComputationOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// The command is required, and a null one throws ArgumentNullException. The tooltip is
        /// stored as given, null included.
        /// </summary>
        public MethodComputationOptions(ICommand revertChangesCommand, string revertChangesTooltip)
        {
            RevertChangesCommand = revertChangesCommand ?? throw new ArgumentNullException(nameof(revertChangesCommand));
            RevertChangesTooltip = revertChangesTooltip;
        }

        public bool IsTransSupportedByLicense
        {
            get;
            set
            {
                // An equal value returns before the store, so assigning the current value raises
                // no PropertyChanged. Most setters below follow the same pattern.
                if (value == field)
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(IsTransSupportedByLicense));
            }
        }

        public bool AlwaysSearchForLostPoints
        {
            get;
            set
            {
                if (value == field)
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(AlwaysSearchForLostPoints));
            }
        }

        /// <summary>
        /// This is the period used while AlwaysSearchForLostPoints is off. UpdateFromDto never
        /// stores a negative value here, because a negative DTO period becomes the flag instead.
        /// </summary>
        public int LostSearchPeriod
        {
            get;
            set
            {
                if (value == field)
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(LostSearchPeriod));
            }
        }

        public decimal MaxPositionSigmaPx
        {
            get;
            set
            {
                // Equals compares the decimals by value, so assigning 1.00m over 1.0m counts as
                // equal and raises nothing.
                if (Equals(value, field))
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(MaxPositionSigmaPx));
            }
        }

        public decimal MaxResidualPerPixel
        {
            get;
            set
            {
                if (Equals(value, field))
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(MaxResidualPerPixel));
            }
        }

        public int AxialMaxSearchDistancePx
        {
            get;
            set
            {
                if (value == field)
                {
                    return;
                }
                field = value;
                // The exponent is computed from this field, so its change is announced too, ahead
                // of the pixel name itself.
                OnPropertyChanged(nameof(AxialMaxSearchDistanceExp));
                OnPropertyChanged(nameof(AxialMaxSearchDistancePx));
            }
        }

        public int AxialMaxSearchDistanceExp
        {
            // Rounds up to the next power-of-two exponent. For example, 100 px gives log2 ≈ 6.64,
            // which rounds up to 7, and 1 px gives 0. Zero or negative pixels give 0.
            get => AxialMaxSearchDistancePx <= 0 ? 0 : (int)Math.Ceiling(Math.Log(AxialMaxSearchDistancePx, 2));
            set
            {
                // The test uses the computed exponent, so with 100 px (exponent 7), setting 7
                // leaves the pixels at 100. Only a different exponent rewrites them.
                if (AxialMaxSearchDistanceExp == value)
                {
                    return;
                }
                // Exponent 7 stores 128 px, while zero or a negative exponent stores 0 px. The
                // pixel setter already announces both names.
                AxialMaxSearchDistancePx = value > 0 ? (int)Math.Pow(2, value) : 0;
                OnPropertyChanged(nameof(AxialMaxSearchDistanceExp));
            }
        }

        public int TransMaxSearchDistancePx
        {
            get;
            set
            {
                if (value == field)
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(TransMaxSearchDistanceExp));
                OnPropertyChanged(nameof(TransMaxSearchDistancePx));
            }
        }

        /// <summary>
        /// Works the same way as the axial pixel and exponent pair above.
        /// </summary>
        public int TransMaxSearchDistanceExp
        {
            get => TransMaxSearchDistancePx <= 0 ? 0 : (int)Math.Ceiling(Math.Log(TransMaxSearchDistancePx, 2));
            set
            {
                if (TransMaxSearchDistanceExp == value)
                {
                    return;
                }
                TransMaxSearchDistancePx = value > 0 ? (int)Math.Pow(2, value) : 0;
                OnPropertyChanged(nameof(TransMaxSearchDistanceExp));
            }
        }

        private int _balancedReferenceImageCount;
        public int BalancedReferenceImageCount
        {
            get => _balancedReferenceImageCount;
            set
            {
                if (_balancedReferenceImageCount == value)
                {
                    return;
                }
                // Values below 1 are stored as 1, so 0 or -3 both become 1. The early-return test
                // compares the incoming value before this clamp.
                _balancedReferenceImageCount = value >= 1 ? value : 1;
                OnPropertyChanged(nameof(BalancedReferenceImageCount));
            }
        }

        public bool UseAntiAliasingGradient
        {
            get;
            set
            {
                if (value == field)
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(UseAntiAliasingGradient));
            }
        }

        public decimal GradientScaleFactor
        {
            get;
            set
            {
                if (Equals(value, field))
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(GradientScaleFactor));
            }
        }

        public int FilterLengthPx
        {
            get;
            set
            {
                if (value == field)
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(FilterLengthPx));
            }
        }

        public string RevertChangesTooltip { get; }

        public ICommand RevertChangesCommand { get; }

        /// <summary>
        /// Assigns each option through its setter, so each changed value raises its own
        /// PropertyChanged. The command and tooltip are left as they are.
        /// </summary>
        public void UpdateFromDto(global::Privenex.Application.Requests.Methods.Dtos.MethodComputationOptionsDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }
            MaxPositionSigmaPx = dto.MaxPositionSigmaPx;
            MaxResidualPerPixel = dto.MaxResidualPerPixel;
            // A negative DTO period means always search. For example, -1 sets the flag and stores
            // period 0, while 5 clears the flag and stores 5.
            AlwaysSearchForLostPoints = dto.LostSearchPeriod < 0;
            LostSearchPeriod = dto.LostSearchPeriod >= 0 ? dto.LostSearchPeriod : 0;
            AxialMaxSearchDistancePx = dto.AxialMaxSearchDistancePx;
            TransMaxSearchDistancePx = dto.TransMaxSearchDistancePx;
            BalancedReferenceImageCount = dto.BalancedReferenceImageCount;
            UseAntiAliasingGradient = dto.UseAntiAliasingGradient;
            GradientScaleFactor = dto.GradientScaleFactor;
            FilterLengthPx = dto.FilterLengthPx;
        }

        /// <summary>
        /// Reverses UpdateFromDto. With the flag on, the period is written as -1 whatever
        /// LostSearchPeriod holds, so a DTO period of -5 comes back as -1.
        /// </summary>
        public global::Privenex.Application.Requests.Methods.Dtos.MethodComputationOptionsDto CreateDto() =>
            new()
            {
                MaxPositionSigmaPx = MaxPositionSigmaPx,
                MaxResidualPerPixel = MaxResidualPerPixel,
                LostSearchPeriod = AlwaysSearchForLostPoints ? -1 : LostSearchPeriod,
                AxialMaxSearchDistancePx = AxialMaxSearchDistancePx,
                TransMaxSearchDistancePx = TransMaxSearchDistancePx,
                BalancedReferenceImageCount = BalancedReferenceImageCount,
                UseAntiAliasingGradient = UseAntiAliasingGradient,
                GradientScaleFactor = GradientScaleFactor,
                FilterLengthPx = FilterLengthPx
            };

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion
    }
}

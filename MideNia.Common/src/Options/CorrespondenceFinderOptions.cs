/*
 * Holds the correspondence finder's tunable parameters as change-notifying properties for a view
 * and copies them to and from CorrespondenceFinderOptionsDto. Two pixel limits are also exposed as
 * base-2 exponents, so a view can edit them in powers of two while the pixel value remains the
 * stored state. The constructor used decides what the revert command restores. The factory
 * overload loads application defaults. The mediator overload resets the stored options and reloads
 * them from the global tracking settings. Both paths ask the user first and change nothing on a
 * negative answer.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using PropertyChanged;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Prism.Commands;

namespace MideNia.Common.Options
{
    public class CorrespondenceFinderOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// This static logger is passed to WithLogger, together with the dialog service, whenever a
        /// revert command starts its task.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CorrespondenceFinderOptions));
        private int _templateSide;
        /// <summary>
        /// Holds focus state for the template side input, written by the selector control's focus
        /// handlers. It is not copied to or from the DTO.
        /// </summary>
        private bool _isTemplateSideFocused;
        private int _maxDisparityChangePx;
        private int _maxGlobalSearchRadiusPx;
        private double _maxFinalEpipolarUndistPx;
        private double _maxPositionSigmaPx;
        private double _maxResidualPerPixel;
        private double _patternQualityScore;
        private bool _complexSearch;

        public int TemplateSide
        {
            get => _templateSide;
            set
            {
                if (_templateSide == value)
                {
                    return;
                }

                _templateSide = value;
                OnPropertyChanged(nameof(TemplateSide));
            }
        }

        public bool IsTemplateSideFocused
        {
            get => _isTemplateSideFocused;
            set
            {
                if (_isTemplateSideFocused == value)
                {
                    return;
                }

                _isTemplateSideFocused = value;
                OnPropertyChanged(nameof(IsTemplateSideFocused));
            }
        }

        public int MaxDisparityChangePx
        {
            get => _maxDisparityChangePx;
            set
            {
                if (_maxDisparityChangePx == value)
                {
                    return;
                }

                _maxDisparityChangePx = value;
                // Both names are announced because MaxDisparityChangeExp has no storage of its own
                // and is computed from this field.
                OnPropertyChanged(nameof(MaxDisparityChangeExp));
                OnPropertyChanged(nameof(MaxDisparityChangePx));
            }
        }

        /// <summary>
        /// The exponent is the ceiling of log2 of the pixel value, so values that are not powers of
        /// two round up: 100 px gives log2 ≈ 6.64, reported as 7. Zero or negative pixel values
        /// report 0.
        /// </summary>
        public int MaxDisparityChangeExp
        {
            get
            {
                if (MaxDisparityChangePx <= 0)
                {
                    return 0;
                }

                return (int)Math.Ceiling(Math.Log(MaxDisparityChangePx, 2));
            }
            set
            {
                // The comparison is against the computed exponent, so a stored 100 px and a
                // requested exponent of 7 count as equal and the 100 px value is kept.
                if (MaxDisparityChangeExp == value)
                {
                    return;
                }

                // An exponent of 7 stores 2^7 = 128 px. Any exponent of zero or below stores 0 px,
                // not 2^0 = 1. The Px setter then raises both notifications.
                MaxDisparityChangePx = value > 0 ? (int)Math.Pow(2, value) : 0;
                OnPropertyChanged(nameof(MaxDisparityChangeExp));
            }
        }

        public int MaxGlobalSearchRadiusPx
        {
            get => _maxGlobalSearchRadiusPx;
            set
            {
                if (_maxGlobalSearchRadiusPx == value)
                {
                    return;
                }

                _maxGlobalSearchRadiusPx = value;
                OnPropertyChanged(nameof(MaxGlobalSearchRadiusExp));
                OnPropertyChanged(nameof(MaxGlobalSearchRadiusPx));
            }
        }

        /// <summary>
        /// Uses the same power-of-two mapping as MaxDisparityChangeExp, applied to the search
        /// radius: 33 px reads as exponent 6, and setting exponent 6 stores 64 px.
        /// </summary>
        public int MaxGlobalSearchRadiusExp
        {
            get
            {
                if (MaxGlobalSearchRadiusPx <= 0)
                {
                    return 0;
                }

                return (int)Math.Ceiling(Math.Log(MaxGlobalSearchRadiusPx, 2));
            }
            set
            {
                if (MaxGlobalSearchRadiusExp == value)
                {
                    return;
                }

                MaxGlobalSearchRadiusPx = value > 0 ? (int)Math.Pow(2, value) : 0;
                OnPropertyChanged(nameof(MaxGlobalSearchRadiusExp));
            }
        }
        
        public double MaxFinalEpipolarUndistPx
        {
            get => _maxFinalEpipolarUndistPx;
            set
            {
                if (_maxFinalEpipolarUndistPx == value)
                {
                    return;
                }

                _maxFinalEpipolarUndistPx = value;
                OnPropertyChanged(nameof(MaxFinalEpipolarUndistPx));
            }
        }

        public double MaxPositionSigmaPx
        {
            get => _maxPositionSigmaPx;
            set
            {
                if (_maxPositionSigmaPx == value)
                {
                    return;
                }

                _maxPositionSigmaPx = value;
                OnPropertyChanged(nameof(MaxPositionSigmaPx));
            }
        }

        public double MaxResidualPerPixel
        {
            get => _maxResidualPerPixel;
            set
            {
                if (_maxResidualPerPixel == value)
                {
                    return;
                }

                _maxResidualPerPixel = value;
                OnPropertyChanged(nameof(MaxResidualPerPixel));
            }
        }

        public double PatternQualityScore
        {
            get => _patternQualityScore;
            set
            {
                if (_patternQualityScore == value)
                {
                    return;
                }

                _patternQualityScore = value;
                OnPropertyChanged(nameof(PatternQualityScore));
            }
        }

        public bool ComplexSearch
        {
            get => _complexSearch;
            set
            {
                if (_complexSearch == value)
                {
                    return;
                }

                _complexSearch = value;
                OnPropertyChanged(nameof(ComplexSearch));
            }
        }

        /// <summary>
        /// The tooltip text is fixed by the constructor, so it matches the kind of defaults the
        /// command restores.
        /// </summary>
        public string RevertChangesTooltip { get; }

        public ICommand RevertChangesCommand { get; }

        public CorrespondenceFinderOptions(IDialogService dialogService, IComputationOptionsFactory factory)
        {
            RevertChangesCommand = new DelegateCommand(() =>
            {
                // The delegate does not await the task. It starts the task and passes it to
                // WithLogger with the static logger and the dialog service.
                RevertToApplicationDefaults(factory, dialogService)
                    .WithLogger(Log, dialogService);
            });
            RevertChangesTooltip = Strings.Revert3DOptionsToAppDefaults;
        }

        /// <summary>
        /// With this overload, the revert command resets the persisted correspondence finder
        /// options through the mediator and then reloads them.
        /// </summary>
        public CorrespondenceFinderOptions(IDialogService dialogService, IMediator mediator)
        {
            RevertChangesCommand = new DelegateCommand(() =>
            {
                RevertToFactoryDefaults(mediator, dialogService)
                    .WithLogger(Log, dialogService);
            });
            RevertChangesTooltip = Strings.RevertChangesToFactoryDefaults;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Every value goes through its setter, so unchanged values raise nothing and changed ones
        /// notify the view. A null DTO throws before any property changes. IsTemplateSideFocused is
        /// left untouched.
        /// </summary>
        public void UpdateFromDto(CorrespondenceFinderOptionsDto dto)
        {
            if (dto is null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            TemplateSide = dto.TemplateSide;
            // Setting the pixel value also refreshes the exponent view, because the Px setter
            // raises both notifications.
            MaxDisparityChangePx = dto.MaxDisparityChangePx;
            MaxGlobalSearchRadiusPx = dto.MaxGlobalSearchRadiusPx;
            MaxFinalEpipolarUndistPx = dto.MaxFinalEpipolarUndistPx;
            MaxPositionSigmaPx = dto.MaxPositionSigmaPx;
            MaxResidualPerPixel = dto.MaxResidualPerPixel;
            PatternQualityScore = dto.PatternQualityScore;
            ComplexSearch = dto.ComplexSearch;
        }

        /// <summary>
        /// The exponents are not written to the DTO because they are derived from the pixel fields.
        /// </summary>
        public CorrespondenceFinderOptionsDto CreateDto()
        {
            return new CorrespondenceFinderOptionsDto
            {
                TemplateSide = TemplateSide,
                MaxDisparityChangePx = MaxDisparityChangePx,
                MaxGlobalSearchRadiusPx = MaxGlobalSearchRadiusPx,
                MaxFinalEpipolarUndistPx = MaxFinalEpipolarUndistPx,
                MaxPositionSigmaPx = MaxPositionSigmaPx,
                MaxResidualPerPixel = MaxResidualPerPixel,
                PatternQualityScore = PatternQualityScore,
                ComplexSearch = ComplexSearch
            };
        }

        private async Task RevertToApplicationDefaults(IComputationOptionsFactory optionsFactory, IDialogService dialogService)
        {
            // ConfigureAwait(true) resumes on the captured context, so the notifications raised by
            // UpdateFromDto after the await happen where the command was invoked.
            var result = await dialogService.ShowQuestion(Strings.RevertOptions, Strings.Revert3DOptionsToAppDefaultsQuestion)
                .ConfigureAwait(true);
            if (result.IsNegative())
            {
                return;
            }

            var dto = optionsFactory.CreateCorrespondenceFinderDefault();
            UpdateFromDto(dto);
        }

        private async Task RevertToFactoryDefaults(IMediator mediator, IDialogService dialogService)
        {
            var result = await dialogService.ShowQuestion(Strings.RevertChanges, Strings.RevertChangesToFactoryDefaultsQuestion)
                .ConfigureAwait(true);
            if (result.IsNegative())
            {
                return;
            }

            // The reset is awaited before the settings query so that the query returns the values
            // as they are after the reset.
            await mediator.Send(new ResetCorrespondenceFinderOptions()).ConfigureAwait(true);
            GlobalTrackingSettingsDto dto = await mediator.Send(new GetGlobalTrackingSettings()).ConfigureAwait(true);

            UpdateFromDto(dto.DefaultCorrespondenceFinderOptions);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Lets the user choose how correspondences are found for one method (regular, planar or
 * cylindrical), loading the stored mode through the mediator and sending a change command whenever
 * the bound property is set. The public FindingMode setter raises notifications for the mode, its
 * derived flags and the tooltip. It then starts an asynchronous handler that checks the licence,
 * sends the change and, if either step refuses, shows a dialog and restores the previous mode.
 * Loads and rollbacks go through SetFindingModeDiscreetly instead, which writes the backing field
 * directly so no command is sent back. MethodId must be assigned before activation, and the mode
 * is only loaded and kept in sync with calibration notifications when Is3D is true.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Common.Measurement.ViewModels
{
    public class CorrespondenceFindingModeSelectorViewModel : ICorrespondenceFindingModeSelectorViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CorrespondenceFindingModeSelectorViewModel));

        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Backing field written both by the setter and by SetFindingModeDiscreetly; writing it
        /// directly is what keeps a load or a rollback from sending another change command.
        /// </summary>
        private CorrespondenceFindingModeDto _findingMode;

        private bool m_IsActivated;

        private bool m_Is3D;

        /// <summary>
        /// Starts as an empty string rather than null, so the null checks in the activation and
        /// change handlers only fire after MethodId has been explicitly set to null.
        /// </summary>
        private string m_MethodId = string.Empty;

        public CorrespondenceFindingModeSelectorViewModel(IMediator mediator, IDialogService dialogService,
            ILicenseManager licenseManager)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            _licenseManager = licenseManager;
        }

        public CorrespondenceFindingModeDto FindingMode
        {
            get => _findingMode;
            set
            {
                // Setting the current value again returns here, so re-selecting the same mode
                // raises no notifications and sends no command.
                if (_findingMode == value)
                {
                    return;
                }

                // The previous mode is kept so the async handler can put it back if the licence
                // check or the change command fails.
                var oldMode = _findingMode;
                _findingMode = value;
                OnPropertyChanged(nameof(IsNonRegularModeSelected));
                OnPropertyChanged(nameof(IsPlanarModeSelected));
                OnPropertyChanged(nameof(Tooltip));
                OnPropertyChanged(nameof(FindingMode));

                // The task is not awaited: the setter returns before the command completes, and
                // the task is handed to WithLogger with this class's logger instead of reaching
                // the caller.
                OnFindingModeChangedAsync(oldMode).WithLogger(Log);
            }
        }

        /// <summary>
        /// True for Planar and Cylindrical; false only for Regular.
        /// </summary>
        public bool IsNonRegularModeSelected => FindingMode != CorrespondenceFindingModeDto.Regular;
        public bool IsPlanarModeSelected => FindingMode == CorrespondenceFindingModeDto.Planar;

        public string Tooltip
        {
            get
            {
                // Any value outside the three handled modes throws, so a new mode in the DTO needs
                // its own tooltip entry here.
                return FindingMode switch
                {
                    CorrespondenceFindingModeDto.Regular => Strings.CorrespondenceFindingModeRegularTooltip,
                    CorrespondenceFindingModeDto.Planar => Strings.CorrespondenceFindingModePlanarTooltip,
                    CorrespondenceFindingModeDto.Cylindrical => Strings.CorrespondenceFindingModeCylindricalTooltip,
                    _ => throw new ArgumentOutOfRangeException()
                };
            }
        }

        public bool IsActivated
        {
            get => m_IsActivated;
            set
            {
                if (m_IsActivated == value)
                {
                    return;
                }

                m_IsActivated = value;
                OnPropertyChanged();
            }
        }

        public string? MethodId
        {
            get => m_MethodId;
            set
            {
                if (string.Equals(m_MethodId, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The null-forgiving operator lets a null be stored in the field; the activation
                // and change handlers check for that case and throw.
                m_MethodId = value!;
                OnPropertyChanged();
            }
        }

        public bool Is3D
        {
            get => m_Is3D;
            set
            {
                if (m_Is3D == value)
                {
                    return;
                }

                m_Is3D = value;
                OnPropertyChanged();
            }
        }

        public async Task OnActivateAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Logic error - method ID must be assigned at this point.");
            }

            // In 2D nothing is loaded or subscribed, and OnDeactivateAsync mirrors this by
            // unsubscribing only when Is3D is true, so Is3D must not change between activation and
            // deactivation.
            if (!Is3D)
            {
                return;
            }

            // ConfigureAwait(true) resumes on the captured context, so the property notifications
            // raised next come from that same context.
            var findingMode = await _mediator.Send(new GetCorrespondenceFindingMode(MethodId)).ConfigureAwait(true);
            // The stored mode is applied discreetly, so loading it does not send it back as a
            // change command.
            SetFindingModeDiscreetly(findingMode);
            // The subscription is added only after the first load, so a reset notification
            // arriving before this point is not handled.
            EventNotifier.SubscribeUi<CalibrationParametersChanged>(OnCalibrationParametersChanged);
        }

        public Task OnDeactivateAsync()
        {
            if (Is3D)
            {
                EventNotifier.Unsubscribe<CalibrationParametersChanged>(OnCalibrationParametersChanged);
            }

            return Task.CompletedTask;
        }

        private async Task OnFindingModeChangedAsync(CorrespondenceFindingModeDto oldFindingMode)
        {
            if (!Is3D)
            {
                throw new InvalidOperationException("Finding mode selection is available only in 3D.");
            }

            if (MethodId == null)
            {
                throw new InvalidOperationException("Logic error - method ID must be assigned at this point.");
            }

            // Only switching to Regular is licence-gated; Planar and Cylindrical go straight to
            // the change command.
            if (FindingMode == CorrespondenceFindingModeDto.Regular &&
                !_licenseManager.IsFeatureAvailable(Feature.CorrespondenceFindingModeRegular))
            {
                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Strings.RegularFindingModeIsNotSupportedByLicense)
                    .ConfigureAwait(true);
                // The rollback bypasses the setter, so the view returns to the old mode without
                // running this handler again.
                SetFindingModeDiscreetly(oldFindingMode);
                return;
            }

            var cmd = new ChangeCorrespondenceFindingMode(MethodId, FindingMode);
            var result = await _mediator.Send(cmd).ConfigureAwait(true);
            // A false result means the change was refused, and the mode shown is rolled back to
            // what it was before.
            if (result == false)
            {
                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Strings.ChangeDistanceMapsProbeOutsideOfImageError)
                    .ConfigureAwait(true);
                SetFindingModeDiscreetly(oldFindingMode);
                return;
            }

            // By this point the cylindrical change has already been accepted; the following
            // queries only check the specimen diameter and warn, with no rollback.
            if (FindingMode == CorrespondenceFindingModeDto.Cylindrical)
            {
                var isRealtimeOpenQuery = new IsRealtimeMethodOpen();
                GetBriefMethodFileInfo? infoQuery;
                // When a realtime method is open, the file info is requested with no record name;
                // otherwise the current record's name is looked up first and passed along.
                if (await _mediator.Send(isRealtimeOpenQuery).ConfigureAwait(true))
                {
                    infoQuery = new GetBriefMethodFileInfo(MethodId, null, Is3D);
                }
                else
                {
                    var recordInfoQuery = new GetCurrentRecordInfo(MethodId);
                    var info = await _mediator.Send(recordInfoQuery).ConfigureAwait(true);
                    infoQuery = new GetBriefMethodFileInfo(MethodId, info.Name, Is3D);
                }

                var fileInfo = await _mediator.Send(infoQuery).ConfigureAwait(true);

                decimal? specimenDiameter = fileInfo.SpecimenDiameter!;
                if (specimenDiameter == null)
                {
                    // A missing diameter is treated as a logic error and throws, while a diameter
                    // of zero only produces the warning below.
                    throw new InvalidOperationException("Logic error - specimen diameter cannot be null when switching to cylindrical mode.");
                }

                specimenDiameter = fileInfo.SpecimenDiameter!;
                if (specimenDiameter == 0)
                {
                    await _dialogService.ShowInfo(Strings.Warning, Strings.SpecimenDiameterNotDefined).ConfigureAwait(true);
                    return;
                }
            }
        }

        private void OnCalibrationParametersChanged(CalibrationParametersChanged ntx)
        {
            // Ignores notifications for other methods and those that did not reset the finding
            // mode.
            if (ntx.MethodId != MethodId || !ntx.CorrespondenceFindingModeReset)
            {
                return;
            }

            OnCalibrationParametersChangedAsync().WithLogger(Log);
        }

        private async Task OnCalibrationParametersChangedAsync()
        {
            // After a reset the mode is read again from the mediator and applied discreetly, so
            // the new value is not sent back as a change.
            var findingMode = await _mediator.Send(new GetCorrespondenceFindingMode(MethodId)).ConfigureAwait(true);
            SetFindingModeDiscreetly(findingMode);
        }

        private void SetFindingModeDiscreetly(CorrespondenceFindingModeDto findingMode)
        {
            _findingMode = findingMode;
            OnPropertyChanged(nameof(FindingMode));
            OnPropertyChanged(nameof(IsNonRegularModeSelected));
            OnPropertyChanged(nameof(IsPlanarModeSelected));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

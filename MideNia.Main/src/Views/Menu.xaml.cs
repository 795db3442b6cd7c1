/*
 * Menu bar control that turns application notifications into snackbar messages and reports menu
 * and snackbar state back as notifications. The constructor sets the view model as data context,
 * defers the view model's navigation registration until Loaded, turns off duplicate discarding,
 * shows a license banner and subscribes UI handlers for camera, device, calibration, error and
 * remote-save events. Each handler builds a NotificationMessage and routes it through
 * EnqueueMessageIgnoreDuplicates. Opening or closing the menu toggle publishes a
 * PossibleAirspaceProblemNotification, and the snackbar going inactive publishes a dismissal
 * notification.
 */
using System.Windows;
using System.Windows.Controls;
using Privenex.Infrastructure;
using MideNia.Main.ViewModels;
using Sentinel.Licensing;
using MaterialDesignThemes.Wpf;
using System;
using Privenex.Application.Requests.Methods.Notifications;
using MideNia.Main.Resources;
using Privenex.Application.Requests.Cameras.Notifications;
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Infrastructure.Notifications;
using Privenex.Application.Requests.Calibration.Notifications;

namespace MideNia.Main.Views
{
    /// <summary>
    /// Interaction logic for Menu.xaml
    /// </summary>
    public partial class Menu : UserControl
    {
        /// <summary>
        /// Template for the close icon; each queued message gets its own copy as the action content.
        /// </summary>
        private readonly PackIcon _closeIcon = new() { Kind = PackIconKind.CloseCircleOutline };

        /// <summary>
        /// A null view model throws ArgumentNullException. The license manager is used only during
        /// construction.
        /// </summary>
        public Menu(ILicenseManager licenseManager, IMenuViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            // Registration waits until the control is loaded. Loaded can fire more than once, for
            // example when the control is re-added to the visual tree, so this call may repeat.
            Loaded += (s, e) => { viewModel.RegisterNavigationEvent(); };

            // Checked up front so a missing queue fails with a clear message instead of a
            // NullReferenceException at the DiscardDuplicates assignment.
            if (Snackbar.MessageQueue == null)
            {
                throw new InvalidOperationException("Logic error - message queue cannot be null.");
            }

            // by default "dismiss repeated messages" is true - and it hides the current message if the same message is already present in the queue
            // as that behavior is actually quite confusing (you don't expect the message to be hidden after spamming the message generation),
            // we will set this to false, which has this result:
            // 1) the messages are presented during the time as they were generated (not part of snackbar ui)
            // 2) no message is hidden
            Snackbar.MessageQueue.DiscardDuplicates = false;

            // The checks run in order and the first match wins, so a license reported as both
            // academic and educational shows "ACADEMIC LICENSE". When none match, the title is
            // left untouched.
            if (licenseManager.IsAcademicLicense())
            {
                SpecialVersionTitle.Text = "ACADEMIC LICENSE";
                SpecialVersionTitle.Visibility = Visibility.Visible;
            }
            else if (licenseManager.IsEducationalLicense())
            {
                SpecialVersionTitle.Text = "EDUCATIONAL LICENSE";
                SpecialVersionTitle.Visibility = Visibility.Visible;
            }
            else if (licenseManager.IsNotForResaleLicense())
            {
                SpecialVersionTitle.Text = "NOT FOR RESALE";
                SpecialVersionTitle.Visibility = Visibility.Visible;
            }

            // Each handler below either returns early or enqueues exactly one message, so one
            // event adds at most one snackbar entry.
            EventNotifier.SubscribeUi<CalibrationParametersChanged>(OnCalibrationParametersChanged);
            EventNotifier.SubscribeUi<CameraDisconnectedNotification>(OnCameraDisconnectedNotification);
            EventNotifier.SubscribeUi<CameraReconnectedNotification>(OnCameraReconnectedNotification);
            EventNotifier.SubscribeUi<DeviceInfoNotification>(OnDeviceInfoNotification);
            EventNotifier.SubscribeUi<DeviceWarningNotification>(OnDeviceWarningNotification);
            EventNotifier.SubscribeUi<DeviceErrorNotification>(OnDeviceErrorNotification);
            EventNotifier.SubscribeUi<UiUpdateErrorNotification>(OnUiUpdateErrorNotification);
            EventNotifier.SubscribeUi<GenericErrorNotification>(OnGenericErrorNotification);
            EventNotifier.SubscribeUi<CalibrationBarDetectionFinishedNotification>(OnCalibrationBarDetectionFinishedNotification);

            EventNotifier.SubscribeUi<RemoteSaveVideoFinished>(OnRemoteSaveVideoFinished);
        }

        /// <summary>
        /// Only notifications whose CorrespondenceFindingModeReset flag is true produce a message;
        /// other parameter changes are ignored.
        /// </summary>
        private void OnCalibrationParametersChanged(CalibrationParametersChanged ntx)
        {
            if (!ntx.CorrespondenceFindingModeReset)
            {
                return;
            }

            var notification = new NotificationMessage
            {
                Message = Strings.CorrespondenceFindingModeReset,
                IconKind = PackIconKind.Refresh,
            };
            EnqueueMessageIgnoreDuplicates(notification);
        }

        /// <summary>
        /// The camera name and id are passed to the localized format string as arguments 0 and 1.
        /// </summary>
        private void OnCameraDisconnectedNotification(CameraDisconnectedNotification ntx)
        {
            var notification = new NotificationMessage
            {
                Message = string.Format(Strings.CameraConnectionLost, ntx.CameraName, ntx.CameraId),
                IconKind = PackIconKind.WarningOutline,
            };
            EnqueueMessageIgnoreDuplicates(notification);
        }

        private void OnCameraReconnectedNotification(CameraReconnectedNotification ntx)
        {
            var notification = new NotificationMessage
            {
                Message = string.Format(Strings.CameraConnectionRestored, ntx.CameraName, ntx.CameraId),
                IconKind = PackIconKind.Refresh,
            };
            EnqueueMessageIgnoreDuplicates(notification);
        }

        /// <summary>
        /// The notification's own text is shown as is, with no prefix.
        /// </summary>
        private void OnGenericErrorNotification(GenericErrorNotification ntx)
        {
            var notification = new NotificationMessage
            {
                Message = ntx.Message,
                IconKind = PackIconKind.AlertCircleOutline,
            };
            EnqueueMessageIgnoreDuplicates(notification);
        }

        private void OnDeviceInfoNotification(DeviceInfoNotification ntx)
        {
            EnqueueDeviceNotificationMessage(ntx, MideNia.Common.Resources.Strings.Info, PackIconKind.Refresh);
        }

        private void OnDeviceWarningNotification(DeviceWarningNotification ntx)
        {
            EnqueueDeviceNotificationMessage(ntx, MideNia.Common.Resources.Strings.Warning, PackIconKind.WarningOutline);
        }

        /// <summary>
        /// The error prefix comes from the WPF utilities resources, while the info and warning
        /// prefixes come from the common resources.
        /// </summary>
        private void OnDeviceErrorNotification(DeviceErrorNotification ntx)
        {
            EnqueueDeviceNotificationMessage(ntx, Privenex.WpfUtils.Resources.Strings.Error, PackIconKind.AlertCircleOutline);
        }

        /// <summary>
        /// The text takes the form "&lt;error word&gt; [UI]: &lt;message&gt;", with the localized
        /// error word first.
        /// </summary>
        private void OnUiUpdateErrorNotification(UiUpdateErrorNotification ntx)
        {
            var notification = new NotificationMessage
            {
                Message = Privenex.WpfUtils.Resources.Strings.Error + " [UI]: " + ntx.Message,
                IconKind = PackIconKind.AlertCircleOutline,
            };
            EnqueueMessageIgnoreDuplicates(notification);
        }

        /// <summary>
        /// Shared by the info, warning and error handlers. It builds "&lt;prefix&gt; [&lt;device
        /// name&gt;]: &lt;message&gt;": for example, prefix "Warning", device "Cam1" and message
        /// "Overheat" give "Warning [Cam1]: Overheat".
        /// </summary>
        private void EnqueueDeviceNotificationMessage(DeviceNotification ntx, string msgPrefix, PackIconKind iconKind)
        {
            NotificationMessage notification = new()
            {
                Message = msgPrefix + " [" + ntx.DeviceName + "]: " + ntx.Message,
                IconKind = iconKind
            };
            EnqueueMessageIgnoreDuplicates(notification);
        }

        /// <summary>
        /// Maps each detection result to a text and an icon. A missing bar or too large an error
        /// gives a warning, and success puts the calibration id into the message. Any other enum
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        private void OnCalibrationBarDetectionFinishedNotification(CalibrationBarDetectionFinishedNotification ntx)
        {
            string message;
            PackIconKind iconKind;
            switch (ntx.Result)
            {
                case CalibrationBarDetectionResult.NoBarDetected:
                    message = Strings.NoCalibrationBarDetected;
                    iconKind = PackIconKind.WarningOutline;
                    break;
                case CalibrationBarDetectionResult.MaxErrorExceeded:
                    message = Strings.DetectionErrorTooLarge;
                    iconKind = PackIconKind.WarningOutline;
                    break;
                case CalibrationBarDetectionResult.Success:
                    message = string.Format(Strings.CheckCalibrationFinishedSuccessfully, ntx.CalibrationId);
                    iconKind = PackIconKind.Refresh;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var notification = new NotificationMessage
            {
                Message = message,
                IconKind = iconKind,
            };
            EnqueueMessageIgnoreDuplicates(notification);
        }

        /// <summary>
        /// A successful save is silent; only a failed save shows a warning.
        /// </summary>
        private void OnRemoteSaveVideoFinished(RemoteSaveVideoFinished ntx)
        {
            if (ntx.Success)
            {
                return;
            }

            var notification = new NotificationMessage
            {
                Message = Strings.RemoteVideoSavingFailed,
                IconKind = PackIconKind.WarningOutline,
            };
            EnqueueMessageIgnoreDuplicates(notification);
        }

        /// <summary>
        /// No filtering happens here, and repeated messages still show because the constructor set
        /// DiscardDuplicates to false. Each call creates a new close icon from _closeIcon's kind
        /// because a WPF element can have only one visual parent, so one shared icon could not be
        /// the content of several messages at once. The action callback does nothing.
        /// </summary>
        private void EnqueueMessageIgnoreDuplicates(NotificationMessage notificationMessage)
        {
            // Checked again because Snackbar.MessageQueue is a settable property and may have
            // changed since construction.
            if (Snackbar.MessageQueue == null)
            {
                throw new InvalidOperationException("Logic error - message queue cannot be null.");
            }
            Snackbar.MessageQueue.Enqueue(notificationMessage, new PackIcon { Kind = _closeIcon.Kind }, () => { });
        }

        /// <summary>
        /// Unchecking the toggle closes the menu after any menu button click and, if the toggle was
        /// checked, triggers MenuToggleButtonOnUnchecked.
        /// </summary>
        private void MenuButton_OnClick(object sender, RoutedEventArgs e)
        {
            MenuToggleButton.IsChecked = false;
        }

        /// <summary>
        /// Opening publishes true and closing publishes false, so subscribers can track whether the
        /// menu is open.
        /// </summary>
        private void MenuToggleButtonOnChecked(object sender, RoutedEventArgs e)
        {
            EventNotifier.Publish(new PossibleAirspaceProblemNotification(true));
        }

        private void MenuToggleButtonOnUnchecked(object sender, RoutedEventArgs e)
        {
            EventNotifier.Publish(new PossibleAirspaceProblemNotification(false));
        }

        /// <summary>
        /// Acts only when the snackbar turns inactive; becoming active publishes nothing.
        /// </summary>
        private void Snackbar_OnIsActiveChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            if (!Snackbar.IsActive)
            {
                EventNotifier.Publish(new MessageQueueDismissedNotification());
            }
        }
    }
}

using System;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Settings.Resources;
using Nito.Mvvm;

namespace MideNia.Settings.ViewModels.DeviceConfigurations
{
    public static class DeviceConfigurationViewModelExtensions
    {
        /// <summary>
        /// The first save stores the new values before they are applied. The second save records
        /// whether the device should start with the application, based on its state after the
        /// apply.
        /// </summary>
        public static NotifyTask CreateApplyChangesNotifyTask(this IOutputDeviceConfigurationViewModel deviceConfiguration)
        {
            return NotifyTask.Create(async () =>
            {
                try
                {
                    // Save without checking if running is useful when changing values of an active device
                    await deviceConfiguration.SaveChanges();
                    await deviceConfiguration.ApplyConfiguration();
                    deviceConfiguration.RunOnApplicationStart = deviceConfiguration.IsActive;
                    await deviceConfiguration.SaveChanges();
                }
                catch (Exception ex)
                {
                    // Update running status, so settings are applied if possible
                    var isRunning = await deviceConfiguration.IsRunning();
                    // Active reflects the device's actual state after the failure, so the saved
                    // flag is not left claiming it runs.
                    deviceConfiguration.IsActive = isRunning;

                    await deviceConfiguration.SaveChanges();

                    var message = ex is LocalizableException localizableException
                        ? localizableException.UiMessage
                        : ex.Message; // Dont use localized message here for detailed error message.

                    EventNotifier.Publish(new GenericErrorNotification($"{Strings.FailedToApplyChanges}{Environment.NewLine}{message}"));

                    // Rethrown after notifying, so the NotifyTask ends faulted and bindings can
                    // see the error.
                    throw;
                }
            }
            );
        }

        /// <summary>
        /// Input devices are tested only when active; an inactive one is saved without any
        /// connection attempt.
        /// </summary>
        public static NotifyTask CreateApplyChangesNotifyTask(this IInputDeviceConfigurationViewModel deviceConfiguration)
        {
            return NotifyTask.Create(async () =>
            {
                try
                {
                    // Check whether the input device is really connected but only if it is active
                    if (deviceConfiguration.IsActive)
                    {
                        await deviceConfiguration.TestConnection();
                    }

                    // Save without checking if connected is useful when changing values of an already connected device
                    await deviceConfiguration.SaveChanges();
                }
                catch (Exception ex)
                {
                    // Update running status, so settings are applied if possible
                    deviceConfiguration.IsActive = false;

                    // A failed test saves the device as inactive. If this save also throws, that
                    // exception replaces the original and no notification is published.
                    await deviceConfiguration.SaveChanges();
                    var message = ex is LocalizableException localizableException
                        ? localizableException.UiMessage
                        : ex.Message; // Dont use localized message here for detailed error message.
                    EventNotifier.Publish(new GenericErrorNotification($"{Strings.FailedToApplyChanges}{Environment.NewLine}{message}"));

                    throw;
                }
            }
            );
        }
    }
}

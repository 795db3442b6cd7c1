/*
 * Lists the devices that an Advantech control type reports, after first checking that the driver
 * library can be loaded. GetAvailableDevices builds and disposes a throwaway control so that a
 * missing or outdated driver becomes a localized exception. It then creates a real control, maps
 * each supported device through the caller's factory and disposes the control.
 */
namespace Privenex.Domain.Devices.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Automation.BDaq;

    using Privenex.Domain.Devices.Resources;
    using Privenex.Infrastructure;

    /// <summary>
    /// Shared enumeration logic for Advantech device types.
    /// </summary>
    public abstract class AdvantechDeviceBase<TFunctionCtrl> where TFunctionCtrl : DaqCtrlBase, new()
    {
        protected static IReadOnlyList<TInfo> GetAvailableDevices<TInfo>(Func<string, int, TInfo> deviceInfoFactory) where TInfo : AdvantechDeviceInfo
        {
            try
            {
                // Constructing this control is the probe: a DllNotFoundException or
                // EntryPointNotFoundException raised here is mapped to the matching localized
                // message below.
                using var fakeCtrl = new AdvantechFakeCtrl { DllFound = true };
            }
            catch (DllNotFoundException)
            {
                throw new LocalizableException(Strings.ResourceManager, nameof(Strings.AdvantechDriverNotInstalled));
            }
            catch (EntryPointNotFoundException)
            {
                throw new LocalizableException(Strings.ResourceManager, nameof(Strings.AdvantechDriverIsOutdated));
            }

            var deviceCtrl = new TFunctionCtrl();
            try
            {
                // Each name has the form "Description (ID: n)", so device number 3 yields "...
                // (ID: 3)", and the number is also passed on as the second argument.
                return deviceCtrl.SupportedDevices
                    .Select(d => deviceInfoFactory($"{d.Description} (ID: {d.DeviceNumber})", d.DeviceNumber))
                    .ToList();
            }
            finally
            {
                // Runs in finally, so the control is disposed even when reading SupportedDevices
                // throws.
                deviceCtrl?.Dispose();
            }
        }

        /// <summary>
        /// Deinitialization and disposal reach the base class only when DllFound is true, and the
        /// property defaults to false.
        /// </summary>
        internal class AdvantechFakeCtrl : InstantAoCtrl
        {
            public bool DllFound { get; set; }

            protected override void DeinitializeControl()
            {
                if (DllFound)
                    base.DeinitializeControl();
            }


            protected override void Dispose(bool disposing)
            {
                if (DllFound)
                    base.Dispose(disposing);
            }
        }
    }
}

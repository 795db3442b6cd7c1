namespace Privenex.Domain.Devices.Resources
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    var temp = new System.Resources.ResourceManager("Privenex.Domain.Devices.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string AdvantechDriverIsOutdated
        {
            get
            {
                return ResourceManager.GetString("AdvantechDriverIsOutdated", resourceCulture);
            }
        }

        internal static string AdvantechDriverNotInstalled
        {
            get
            {
                return ResourceManager.GetString("AdvantechDriverNotInstalled", resourceCulture);
            }
        }

        internal static string BinaryProtocol
        {
            get
            {
                return ResourceManager.GetString("BinaryProtocol", resourceCulture);
            }
        }

        internal static string Channels
        {
            get
            {
                return ResourceManager.GetString("Channels", resourceCulture);
            }
        }

        internal static string DeviceIsNotResponding
        {
            get
            {
                return ResourceManager.GetString("DeviceIsNotResponding", resourceCulture);
            }
        }

        internal static string DeviceMustBeSelected
        {
            get
            {
                return ResourceManager.GetString("DeviceMustBeSelected", resourceCulture);
            }
        }

        internal static string GenericOutput
        {
            get
            {
                return ResourceManager.GetString("GenericOutput", resourceCulture);
            }
        }

        internal static string LightControlEnableNotificationsFailed
        {
            get
            {
                return ResourceManager.GetString("LightControlEnableNotificationsFailed", resourceCulture);
            }
        }

        internal static string LightControlSetTriggerFailed
        {
            get
            {
                return ResourceManager.GetString("LightControlSetTriggerFailed", resourceCulture);
            }
        }

        internal static string LightControlUnexpectedDevice
        {
            get
            {
                return ResourceManager.GetString("LightControlUnexpectedDevice", resourceCulture);
            }
        }

        internal static string MccDaqNoAnalogInputs
        {
            get
            {
                return ResourceManager.GetString("MccDaqNoAnalogInputs", resourceCulture);
            }
        }

        internal static string MccDaqNoAnalogOutputs
        {
            get
            {
                return ResourceManager.GetString("MccDaqNoAnalogOutputs", resourceCulture);
            }
        }

        internal static string MccDaqSoftwareNotInstalled
        {
            get
            {
                return ResourceManager.GetString("MccDaqSoftwareNotInstalled", resourceCulture);
            }
        }

        internal static string ModbusOutput
        {
            get
            {
                return ResourceManager.GetString("ModbusOutput", resourceCulture);
            }
        }

        internal static string OpenPortFailed
        {
            get
            {
                return ResourceManager.GetString("OpenPortFailed", resourceCulture);
            }
        }

        internal static string RangeVaries
        {
            get
            {
                return ResourceManager.GetString("RangeVaries", resourceCulture);
            }
        }

        internal static string Value
        {
            get
            {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
    }
}

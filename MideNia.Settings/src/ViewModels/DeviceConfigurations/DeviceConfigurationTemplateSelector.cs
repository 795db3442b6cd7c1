/*
 * Chooses the WPF data template for a device configuration view model by its runtime type.
 * Advantech output, pulse generator output and light control each get their assigned template
 * property, and any other item falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Settings.ViewModels.DeviceConfigurations
{
    public class DeviceConfigurationTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AdvantechTemplate { get; set; }

        public DataTemplate PulseGenTemplate { get; set; }

        public DataTemplate LightControlTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return item switch
            {
                IAdvantechOutputConfigurationViewModel _ => AdvantechTemplate,
                IPulseGenOutputConfigurationViewModel _ => PulseGenTemplate,
                LightControlConfigurationViewModel _ => LightControlTemplate,
                _ => base.SelectTemplate(item, container)
            };
        }
    }
}

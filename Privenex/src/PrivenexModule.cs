/*
 * When this Prism module initializes, it adds two theme dictionaries from Utils.Wpf.Ui through the
 * resolved IResourceDictionaryRegister. It also maps LicenseDialogViewModel to the LicenseDialog
 * view with a data template. RegisterTypes adds nothing.
 */
using System;
using Prism.Ioc;
using Prism.Modularity;
using Utils.Wpf;
using Utils.Wpf.Common.Generic;

namespace Privenex
{
    public class PrivenexModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var resourceDictionaryRegister = containerProvider.Resolve<IResourceDictionaryRegister>();

            // Pack URIs name XAML resources compiled into the Utils.Wpf.Ui assembly, so they must
            // be absolute.
            resourceDictionaryRegister.AddResourceDictionary(new Uri($"pack://application:,,,/Utils.Wpf.Ui;component/Themes/Theme.Dialogs.xaml", UriKind.Absolute));
            resourceDictionaryRegister.AddResourceDictionary(new Uri($"pack://application:,,,/Utils.Wpf.Ui;component/Themes/Theme.NumericUpDown.xaml", UriKind.Absolute));

            resourceDictionaryRegister.RegisterDataTemplate<LicenseDialog, LicenseDialogViewModel>();
        }
    }
}

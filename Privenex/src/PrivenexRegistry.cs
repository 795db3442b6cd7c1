/*
 * StructureMap registry that first registers the license manager, dialog services and UI update
 * timer by hand. It then scans the calling assembly with default conventions.
 */
using System;
using System.Linq;
using Privenex.Infrastructure;
using Privenex.WpfUtils;
using Sentinel.Licensing;
using StructureMap;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;

namespace Privenex
{
    public class PrivenexRegistry : Registry
    {
        public PrivenexRegistry() 
        {
            // NOTE: This components must be registered BEFORE scanning assemblies.

            For<ILicenseManager>().Use<SentinelLicenseManager>().Singleton();

            // The AirspaceAwareDialogService singleton gets a plain DialogService as its own
            // IDialogService constructor argument, so it does not resolve to itself.
            For<IDialogService>().Use<AirspaceAwareDialogService>().Ctor<IDialogService>().Is<DialogService>().Singleton();
            // Forwards the Utils.Wpf interface to the same IDialogService singleton.
            For<Utils.Wpf.Interfaces.Dialogs.IDialogService>().Use(ctx => ctx.GetInstance<IDialogService>());

            For<IUiUpdateTimer>().Use<UiUpdateTimer>().Singleton();

            Scan(scanner =>
            {
                scanner.TheCallingAssembly();
                scanner.WithDefaultConventions();
            });
        }

        private class PrivenexFakeLicenseManager : Sentinel.Licensing.FakeLicenseManager
        {
            public PrivenexFakeLicenseManager()
                : base(CompanyBrand.Zalnera)
            {
                // Lists each LicensedProduct value except PrivenexAutoCad, PrivenexMicroStation
                // and any value for which IsObsolete is true.
                var productsImplemented = Enum.GetValues(typeof(LicensedProduct)).OfType<LicensedProduct>()
                                              .Where(item => item != LicensedProduct.PrivenexAutoCad && item != LicensedProduct.PrivenexMicroStation && !item.IsObsolete())
                                              .ToList();
                this.SetSupportedProducts(productsImplemented);
            }
        }
    }
}

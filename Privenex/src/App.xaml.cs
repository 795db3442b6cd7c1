using Privenex.Application;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using MideNia.Accounts;
using MideNia.Calibration;
using MideNia.Common;
using MideNia.Common.Canvas;
using MideNia.Common.Workflow;
using MideNia.Main;
using MideNia.MethodDefinition;
using MideNia.Measurement;
using MideNia.Outputs;
using MideNia.PostProcess;
using MideNia.Settings;
using Privenex.WpfUtils.Behaviors;
using AutoMapper;
using log4net.Config;
using MediatR;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.StructureMap;
using Prism.StructureMap.Ioc;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Utils.Logger;
using Utils.Wpf.Common.Generic;
using WpfCanvas;
using Privenex.Branding;
namespace Privenex
{
    public partial class App : PrismApplication
    {
        private readonly ILogger _log;
        private readonly SingleInstanceApplicationLock _singleInstanceLock;
        private Window _splash;
        private string _culture;
        private string _cultureSpecificFontFamily;

        public App()
        {
            SetDefaultThreadCulture("en");

            _singleInstanceLock = new SingleInstanceApplicationLock();

            XmlConfigurator.Configure();
            LogManager.SetLoggerFactory(new LoggerFactory());
            _log = LogManager.GetLogger(typeof(App));
            AppDomain.CurrentDomain.UnhandledException += UnhandledDomainException;
            CanvasControl.DebugMessageReceived += (sender, args) => { _log.Warn(args.Message); };
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            if (!_singleInstanceLock.TryAcquireExclusiveLock())
            {
                NativeMethods.PostMessage(NativeMethods.HWND_BROADCAST, NativeMethods.WmShowMe, IntPtr.Zero, IntPtr.Zero);
                Current.Shutdown();
                return;
            }
            _log.Info(GetAppStartingInfo());
            base.OnStartup(e);

            _splash?.Close();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var config = new MapperConfigurationExpression();
            ApplicationRegistry.RegisterMappings(config);

            ((StructureMapContainerExtension)Container).Instance.Configure(c =>
                    {
                        c.AddRegistry<PrivenexRegistry>();
                        c.AddRegistry<AccountsModuleRegistry>();
                        c.AddRegistry<CalibrationModuleRegistry>();
                        c.AddRegistry<MainModuleRegistry>();
                        c.AddRegistry<MethodDefinitionModuleRegistry>();
                        c.AddRegistry<SettingsModuleRegistry>();
                        c.AddRegistry<MeasurementModuleRegistry>();
                        c.AddRegistry<CommonModuleRegistry>();
                        c.AddRegistry<CanvasModuleRegistry>();
                        c.AddRegistry<OutputsModuleRegistry>();
                        c.AddRegistry<PostProcessModuleRegistry>();
                        c.AddRegistry<ApplicationRegistry>();
                        c.AddRegistry<Domain.DomainRegistry>();
                        c.AddRegistry<Domain.Devices.DevicesRegistry>();
                        c.AddRegistry<Domain.Persistence.PersistenceRegistry>();
                        c.AddRegistry<Services.Accounts.AccountServicesRegistry>();
                        c.AddRegistry<BrandingRegistry>();
                        c.For<IResourceDictionaryRegister>().Use<ResourceDictionaryRegister>()
                            .Ctor<ResourceDictionary>().Is(o => Resources);
                        c.For<IMapper>().Use<Mapper>(new Mapper(new MapperConfiguration(config)));
                    }
            );

            var mediator = Container.Resolve<IMediator>();
            var generalSettings = Task.Run(() => mediator.Send(new GetGeneralSettings())).GetAwaiter().GetResult();

            LoggerUtilities.SetVerboseLogging(generalSettings.VerboseLogging);

            if (string.IsNullOrEmpty(generalSettings.CultureName))
            {
                Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                var languageSelectionScreen = new LanguageSelectionScreen();
                languageSelectionScreen.ShowDialog();
                Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

                generalSettings.CultureName = languageSelectionScreen.SelectedCulture ?? "en";

                Task.Run(() => mediator.Send(new SetGeneralSettings(generalSettings))).GetAwaiter().GetResult();

            }

            _culture = generalSettings.CultureName;
            _cultureSpecificFontFamily = generalSettings.CultureSpecificFontFamily;
            Container.Resolve<IUiUpdateTimer>().SetRefreshRate(generalSettings.UiRefreshRateHz);
            var brand = Container.Resolve<IBrand>();
            ShowSplashScreen(brand);
        }

        protected override Window CreateShell()
        {
            SetDefaultThreadCulture(_culture);
            EventNotifier.Initialize();
            var shell = Container.Resolve<Shell>();
            if (_cultureSpecificFontFamily != null)
            {
                shell.FontFamily = new FontFamily(_cultureSpecificFontFamily);
            }

            return shell;
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog catalog)
        {
            catalog.AddModule(typeof(PrivenexModule));
            catalog.AddModule(typeof(MainModule));
            catalog.AddModule(typeof(CalibrationModule));
            catalog.AddModule(typeof(MethodModule));
            catalog.AddModule(typeof(MeasurementModule));
            catalog.AddModule(typeof(CommonModule));
            catalog.AddModule(typeof(CanvasModule));
            catalog.AddModule(typeof(OutputsModule));
            catalog.AddModule(typeof(SettingsModule));
            catalog.AddModule(typeof(AccountsModule));
            catalog.AddModule(typeof(PostProcessModule));
        }

        protected override void InitializeModules()
        {
            base.InitializeModules();

            //Start the UI workflow backbone
            Container.Resolve<IUiWorkflowManager>().SubscribeEvents();
        }

        protected override void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
            base.ConfigureDefaultRegionBehaviors(regionBehaviors);

            //Adding a custom behavior override
            regionBehaviors.AddIfMissing("DisposableRegion", typeof(DisposableRegionBehavior));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            if (_singleInstanceLock.HasExclusiveLock)
            {
                ((StructureMapContainerExtension)Container).Instance.Dispose();
                _log.Info("Program exited without errors.");
            }
            _singleInstanceLock.Dispose();
        }

        private static string GetAppStartingInfo()
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var configuration = string.Empty;
#if DEBUG
            configuration = "DEBUG ";
#elif RELEASE
      configuration = "RELEASE ";
#endif
            var message = Environment.NewLine +
                "------------------------------------------------------------------------------" +
                Environment.NewLine +
                $"    Privenex, {configuration}Version {version.Major}.{version.Minor}, Build {version.Build} started" +
                Environment.NewLine +
                "------------------------------------------------------------------------------";
            return message;
        }

        private void SetDefaultThreadCulture(string culture)
        {
            if (!string.IsNullOrEmpty(culture))
            {
                try
                {
                    var cultureInfo = new CultureInfo(culture);
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                    Thread.CurrentThread.CurrentUICulture = cultureInfo;
                }
                catch (Exception ex)
                {
                    _log.Warn($"Failed to set requested culture '{culture}'.", ex);
                }
            }
        }

        private void UnhandledDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            _log.Fatal(e.ExceptionObject);
            _singleInstanceLock.Dispose();
        }

        private void ShowSplashScreen(IBrand brand)
        {
            _splash = new AnimatedSplashScreen(brand);
            _splash.Show();
        }
    }
}

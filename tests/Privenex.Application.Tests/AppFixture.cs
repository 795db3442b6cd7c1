using AutoMapper;
using MediatR;
using Privenex.Domain;
using Privenex.Domain.Devices;
using Privenex.Domain.Persistence;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Services.Accounts;
using Sentinel.Licensing;
using StructureMap;
using Utils.Wpf.Interfaces.Dialogs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Privenex.Application.Tests
{
    /// <summary>
    /// The container as App.RegisterTypes builds it from the non-WPF registries, with the licence
    /// stand-in and a dialog service for what Privenex's WPF registry provides, on a temporary data folder.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        static AppFixture()
        {
            // The persistence settings file lives in the user's data folder: point it at a temporary one.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("privenex-home-").FullName);
        }

        public AppFixture()
        {
            DataFolder = Directory.CreateTempSubdirectory("privenex-data-").FullName;
            var config = new MapperConfigurationExpression();
            ApplicationRegistry.RegisterMappings(config);
            Container = new Container(c =>
            {
                c.For<ILicenseManager>().Use<SentinelLicenseManager>().Singleton();
                c.For<IDialogService>().Use(Dialogs);
                c.AddRegistry<ApplicationRegistry>();
                c.AddRegistry<DomainRegistry>();
                c.AddRegistry<DevicesRegistry>();
                c.AddRegistry<PersistenceRegistry>();
                c.AddRegistry<AccountServicesRegistry>();
                c.For<IMapper>().Use<Mapper>(new Mapper(new MapperConfiguration(config)));
            });
            Container.GetInstance<IPersistenceSettingsRepository>().Save(new PersistenceSettings(DataFolder));
            Mediator = Container.GetInstance<IMediator>();
        }

        public string DataFolder { get; }

        public IContainer Container { get; }

        public IMediator Mediator { get; }

        public TestDialogService Dialogs { get; } = new TestDialogService();

        public void Dispose()
        {
            Container.Dispose();
            Directory.Delete(DataFolder, true);
        }

        public sealed class TestDialogService : IDialogService
        {
            public bool IsDialogOpen { get; set; }
        }
    }

    /// <summary>A progress dialog for the requests that report to one.</summary>
    internal sealed class Progress : IProgressDialog
    {
        public int Value { get; set; }
        public string Message { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public void Dispose() { }
    }
}

/*
 * Registers the domain's service bindings with a StructureMap container: interfaces marked
 * Singleton share one instance per container, and the factories use StructureMap's default
 * lifecycle. TrackedProbeFactory is registered once as a concrete singleton and then forwarded to
 * two interfaces. A convention scan of this assembly then binds each interface named IName to a
 * concrete class Name.
 */
namespace Privenex.Domain
{
    using Cameras;

    using CameraLibrary;
    using CameraLibrary.Common;
    using CameraLibrary.Common.ImageSource.PlayerRecorder;
    using CameraLibrary.Common.ImageSource.RandomAccess;

    using Common;

    using Computation;

    using Inputs;

    using Probes;
    using Probes.ComputedReference;
    using Probes.Services;

    using Scripts;
    using StructureMap;

    public class DomainRegistry : Registry
    {
        public DomainRegistry()
        {
            // The global:: prefix is needed because CameraLibrary is also an imported namespace;
            // without it the name would resolve to the namespace, not the class.
            this.For<ICameraLibrary>().Singleton()
                .Use<global::CameraLibrary.CameraLibrary>();
            this.For<IDomainApp>().Singleton()
                .Use<DomainApp>();
            this.For<IAppFilePaths>().Singleton()
                .Use<AppFilePaths>();
            this.For<ISpecimenAiDetector>().Singleton()
                .Use<SpecimenAiDetector>();

            // Factories
            this.For<ICameraGroupManagerFactory>().Use<CameraGroupManagerFactory>();
            this.For<IDynamicRecorderGroupFactory>().Use<DynamicRecorderGroupFactory>();
            this.For<IImagePlayerRecorderFactory>().Use<ImagePlayerRecorderFactory>();
            this.For<IMethodComputerFactory>().Use<MethodComputerFactory>();
            // A concrete singleton plus the two Forward calls makes ITrackedProbeFactory and
            // IComputedProbeFactory resolve to the same instance; a separate Use for each
            // interface would create two factories.
            this.ForConcreteType<TrackedProbeFactory>().Configure.Singleton();
            this.Forward<TrackedProbeFactory, ITrackedProbeFactory>();
            this.Forward<TrackedProbeFactory, IComputedProbeFactory>();
            this.For<IComputedReferenceProbeFactory>().Use<ComputedReferenceProbeFactory>();
            this.For<IInputValuesProviderFactory>().Use<InputValuesProviderFactory>();
            this.For<IRecordedCustomValuesProviderFactory>().Use<RecordedCustomValuesProviderFactory>();
            this.For<IRecordedImagesAccessorFactory>().Use<RecordedImagesAccessorFactory>();

            this.For<IRealtimeImagePlayerRecorderSettingsFactory>().Use<RealtimeImagePlayerRecorderSettingsFactory>();
            this.For<IOfflineImagePlayerRecorderSettingsFactory>().Use<OfflineImagePlayerRecorderSettingsFactory>();
            this.For<IImagePlayerRecorderSettingsFactory>().Use<ImagePlayerRecorderSettingsFactory>();

            // The convention scan covers the types in this assembly that the explicit bindings
            // above do not name.
            this.Scan(scanner =>
            {
                scanner.TheCallingAssembly();
                scanner.WithDefaultConventions();
            });
        }
    }
}

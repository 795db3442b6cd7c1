/*
 * Sets up StructureMap wiring for the canvas assembly. It scans the assembly by convention first,
 * then adds explicit bindings for each probe layout interface. It also registers the same layout
 * classes as named instances of one shared interface, and binds the polygon triangulation
 * provider.
 */
using GalriNor.Common.PolygonArea;
using GalriNor.Types.PolygonArea;
using MediatR;
using StructureMap;
using WpfCanvas.ProbeServices;
using WpfCanvas.ProbeServices.DefaultServices;

namespace MideNia.Common.Canvas
{
    public class CanvasModuleRegistry : Registry
    {
        public CanvasModuleRegistry()
        {
            // Convention scanning binds each interface in this assembly to its same-named class;
            // the explicit lines after it cover types from the referenced probe service and
            // polygon libraries.
            Scan(scanner =>
            {
                scanner.TheCallingAssembly();
                scanner.WithDefaultConventions();
            });

            For<IBendLineLayoutService>().Use<BendLineLayoutService>();
            For<ITransLineLayoutService>().Use<TransLineLayoutService>();
            For<ICrackProbeLayoutService>().Use<CrackProbeLayoutService>();
            For<IExtremeLineLayoutService>().Use<ExtremeLineLayoutService>();
            For<IRodLineLayoutService>().Use<RodLineLayoutService>();
            For<ITorsionLineLayoutService>().Use<TorsionLineLayoutService>();
            For<IDicAreaLayoutService>().Use<DicAreaLayoutService>();
            For<IRosetteProbeLayoutService>().Use<RosetteProbeLayoutService>();

            // Each layout class is also registered under the common interface, named after its
            // class, so a caller can pick one by string or request them all; a new layout service
            // needs a line in both groups.
            For<IProbeLayoutService>().Use<BendLineLayoutService>().Named("BendLineLayoutService");
            For<IProbeLayoutService>().Use<TorsionLineLayoutService>().Named("TorsionLineLayoutService");
            For<IProbeLayoutService>().Use<TransLineLayoutService>().Named("TransLineLayoutService");
            For<IProbeLayoutService>().Use<CrackProbeLayoutService>().Named("CrackProbeLayoutService");
            For<IProbeLayoutService>().Use<ExtremeLineLayoutService>().Named("ExtremeLineLayoutService");
            For<IProbeLayoutService>().Use<RodLineLayoutService>().Named("RodLineLayoutService");
            For<IProbeLayoutService>().Use<DicAreaLayoutService>().Named("DicAreaLayoutService");
            For<IProbeLayoutService>().Use<RosetteProbeLayoutService>().Named("RosetteProbeLayoutService");
            For<IPolygonTriangulationProvider>().Use<PolygonTriangulationProvider>();
        }
    }
}

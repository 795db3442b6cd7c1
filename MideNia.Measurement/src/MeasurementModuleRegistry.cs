/*
 * A StructureMap registry that sets the three main-content page names and registers each page view
 * as a named object under its name. It then scans its own assembly with default conventions so
 * that interfaces resolve to matching concrete types.
 */
using StructureMap;
using StructureMap.Graph;

using Privenex.Infrastructure;

using MideNia.Measurement.ViewModels;
using MideNia.Measurement.Views;
using MideNia.Measurement.Views.HighSpeed;
using MideNia.Measurement.ViewModels.HighSpeed;
using Privenex.WpfUtils.Generic;

namespace MideNia.Measurement {
	public class MeasurementModuleRegistry : Registry {
		public MeasurementModuleRegistry() {
			// The shared names must be assigned before the Named registrations below read them;
			// with a different order, those pages would be registered under unassigned names.
			MainContentNames.MeasurementPage = "MeasurementPage";
			MainContentNames.DynamicRecorderPage = "DynamicRecorderPage";
			MainContentNames.HighSpeedRecorderPage = "HighSpeedRecorderPage";

			// page
			For<object>().Use<MeasurementPage>().Named(MainContentNames.MeasurementPage);
			For<object>().Use<DynamicRecorderPage>().Named(MainContentNames.DynamicRecorderPage);
			For<object>().Use<HighSpeedRecorderPage>().Named(MainContentNames.HighSpeedRecorderPage);

			Scan(scanner => {
				scanner.TheCallingAssembly();
				scanner.WithDefaultConventions();
			});
		}
	}
}

/*
 * Exercises user scripts through the mediator. A custom value script is created from a template,
 * compile-checked, saved, exported, removed and re-imported. Further tests cover failed compiles,
 * replacing the template, a generic detector script that is saved but not offered, and renaming a
 * script while its method is open. The rename must rewrite the method's computed and output values
 * that use the script and raise a MeasuredValuesUpdatedNotification. Tests remove the custom value
 * scripts they save, which keeps the single-script check in the first test valid on the shared
 * fixture.
 */
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Scripts.Commands;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Infrastructure;
using Xunit;

namespace Privenex.Application.Tests
{
    public class ScriptsTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public ScriptsTests(AppFixture fixture) => _f = fixture;

        /// <summary>
        /// Projects the stored custom value scripts to an array of names so whole lists can be
        /// compared in order.
        /// </summary>
        private async Task<string[]> Names() => (await _f.Mediator.Send(new GetAllCustomValueScripts())).Select(s => s.Name).ToArray();

        [Fact]
        public async Task CustomValueScriptIsSavedExportedRemovedAndImported()
        {
            // The third argument is null here, while the rename test passes the method name "rn-m"
            // there.
            var script = await _f.Mediator.Send(new GetCustomValueScriptTemplate("Ratio", "mm", null, false));
            Assert.False(string.IsNullOrWhiteSpace(script.Code));
            var scripting = await _f.Mediator.Send(new GetScriptingService());
            // TryCompile returns null when the script compiles and error text when it does not, as
            // the broken-script test shows.
            Assert.Null(scripting.TryCompile(script));

            await _f.Mediator.Send(new SaveCustomValueScript(script));
            var saved = Assert.Single(await _f.Mediator.Send(new GetAllCustomValueScripts()));
            Assert.Equal(("Ratio", "mm", script.Code), (saved.Name, saved.Unit, saved.Code));

            // The export target is placed in the fixture's data folder, so it stays available for
            // the import after the script is removed.
            var exported = Path.Combine(_f.DataFolder, "Ratio.script");
            await _f.Mediator.Send(new ExportCustomValueScript("Ratio", exported));
            await _f.Mediator.Send(new RemoveCustomValueScript("Ratio"));
            Assert.Empty(await Names());
            await _f.Mediator.Send(new ImportCustomValueScript(exported));
            Assert.Equal(new[] { "Ratio" }, await Names());

            // Renaming updates the open method's computed values, so it needs that method open.
            var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => _f.Mediator.Send(new RenameCustomValueScript("Quotient", "Ratio", "no-method")));
            Assert.Equal("Method must be open.", refused.Message);

            await _f.Mediator.Send(new RemoveCustomValueScript("Ratio"));
            // A second removal of the same name throws FileNotFoundException instead of passing
            // silently.
            await Assert.ThrowsAsync<FileNotFoundException>(() => _f.Mediator.Send(new RemoveCustomValueScript("Ratio")));
        }

        [Fact]
        public async Task ScriptThatDoesNotCompileReportsItsErrorsAndTheTemplateCanBeReplaced()
        {
            var script = await _f.Mediator.Send(new GetCustomValueScriptTemplate("Broken", "", null, false));
            Assert.Contains("ICustomValueScript", script.Code);
            // The template code is replaced with a statement that cannot compile, so TryCompile
            // must return text containing "error".
            script.Code = "return undefinedName +;";
            var errors = (await _f.Mediator.Send(new GetScriptingService())).TryCompile(script);
            Assert.Contains("error", errors);

            // The saved template text is what every later template request returns, whatever name
            // is asked for.
            await _f.Mediator.Send(new SaveCustomValueTemplateScript("return 42;"));
            Assert.Equal("return 42;", (await _f.Mediator.Send(new GetCustomValueScriptTemplate("x", "", null, false))).Code);
        }
    
        [Fact]
        public async Task ProbeDetectionScriptIsSavedButUnavailableWithoutItsRuntimeLibraries()
        {
            await _f.Mediator.Send(new SaveGenericScript(new GenericScriptDocumentDto { Name = "ProbeTypeDetector", Code = "return null;" }));
            // Generic scripts are stored as <Name>.script under Scripts/Generic in the data
            // folder.
            Assert.True(File.Exists(Path.Combine(_f.DataFolder, "Scripts", "Generic", "ProbeTypeDetector.script")));

            // The detector needs the ONNX and YOLO runtimes, which this machine lacks.
            Assert.Null(await _f.Mediator.Send(new GetProbeDetectionScript()));
            // Although the file exists, the list of generic scripts is empty, matching the null
            // detector above.
            Assert.Empty((await _f.Mediator.Send(new GetAllGenericScripts())).Scripts);
        }
    
        [Fact]
        public async Task RenamingAScriptRenamesTheCustomValueOfTheOpenMethod()
        {
            // The script "Gap" is saved for method "rn-m" before that method is opened.
            await _f.Mediator.Send(new SaveCustomValueScript(await _f.Mediator.Send(new GetCustomValueScriptTemplate("Gap", "mm", "rn-m", false))));
            var app = _f.Container.GetInstance<IDomainApp>();
            // The method is opened as OpenMethodHandler does behind its licence check.
            var method = MeasurementTests.SaveMethod(_f, "rn-m", "cam0");
            var gap = new ProbeValueId("Gap", ComputedValueType.CustomValue);
            // The 2-second averaging is set so the test can check that the rename keeps settings
            // other than the id.
            method.SetComputedValues(new[] { new ComputedValueConfig(gap) { AveragingSec = 2 } });
            // Two outputs of the value both follow the rename.
            method.SetOutputValues(new[] { new OutputValueConfig(gap, new DeviceChannelId("dac", "0")), new OutputValueConfig(gap, new DeviceChannelId("dac", "1")) { MaxValue = 5 } });
            app.OpenMethod(method);
            var updated = new List<string>();
            // The handler records each notified method id; the later check expects exactly one
            // notification, for "rn-m".
            Action<MeasuredValuesUpdatedNotification> onUpdated = n => updated.Add(n.MethodId);
            // Subscribing before the rename and unsubscribing in finally keeps this handler from
            // seeing notifications of other tests.
            EventNotifier.Subscribe(onUpdated);
            try
            {
                await _f.Mediator.Send(new RenameCustomValueScript("Width", "Gap", "rn-m"));

                Assert.Equal(new[] { "Width" }, await Names());
                var value = Assert.Single(method.ComputedValues);
                Assert.Equal(("Width", 2m), (value.Id.ProbeId, value.AveragingSec));
                // Both outputs are renamed to "Width" while keeping their channel names and
                // MaxValue: none on channel 0 and 5 on channel 1.
                Assert.Equal(new[] { ("Width", "0", (decimal?)null), ("Width", "1", 5m) }, method.OutputValues.Select(o => (o.ProbeValueId.ProbeId, o.Id.ChannelName, o.MaxValue)));
                Assert.Equal(new[] { "rn-m" }, updated);
            }
            finally
            {
                EventNotifier.Unsubscribe(onUpdated);
                app.CloseMethod();
                // Removing the renamed script leaves the shared store without custom value scripts
                // for the other tests.
                await _f.Mediator.Send(new RemoveCustomValueScript("Width"));
            }
        }
    }
}

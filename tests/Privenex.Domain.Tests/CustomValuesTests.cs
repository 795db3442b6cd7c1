/*
 * Compiles custom value scripts through the custom values provider, then evaluates them against a
 * set of input values. A local script manager gives the provider documents that carry the assembly
 * references and namespace imports the scripts need. One script reads an input, doubles it and
 * adds the time. The other names an unknown type, so it fails to compile. That failure comes back
 * as the value's error message, with a null value, while the working script still produces its
 * result.
 */
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;
using Privenex.Domain.Scripts;
using Privenex.Domain.Scripts.Probes;
using Xunit;

namespace Privenex.Domain.Tests;

public class CustomValuesTests
{
    // The program's script manager hands over documents with these references and imports.
    private sealed class Scripts : ICustomValueScriptManager
    {
        private readonly CustomValueScriptDocument[] _documents;

        /// <summary>
        /// Every document gets the same references and imports, so both scripts compile against
        /// ICustomValueScript and the probe script types.
        /// </summary>
        public Scripts(params (string name, string code)[] scripts) =>
            _documents = scripts.Select(s => new CustomValueScriptDocument(s.name, ".", s.code)
            {
                AssemblyReferences = { typeof(object).Assembly, typeof(Enumerable).Assembly, typeof(ICustomValueScript).Assembly },
                Imports = { "System", "System.Linq", typeof(ICustomValueScript).Namespace, typeof(IScriptProbe).Namespace },
            }).ToArray();

        public IList<CustomValueScriptDocument> GetAll() => _documents;

        /// <summary>
        /// The template members are not used by this test and throw if called.
        /// </summary>
        public CustomValueScriptDocument GetCustomValueScriptTemplate(string requestedCustomValueName, string unit, string associatedMethodId, bool isAssociatedMethod3) =>
            throw new NotSupportedException();

        public void SetCustomValueScriptTemplate(string templateCode) => throw new NotSupportedException();
    }

    [Fact]
    public async Task ScriptComputesAValueFromInputs_AndAFailingCompileReportsItsError()
    {
        var doubled = ProbeValueId.CreateForCustomValue("Doubled");
        var broken = ProbeValueId.CreateForCustomValue("Broken");
        // The script reads the input under the key "Dev / Force" and returns input * 2 + t. With
        // 21 and t = 0.5 that gives 21 * 2 + 0.5 = 42.5.
        const string code = "class V : ICustomValueScript { public double? Evaluate(double t, ScriptData d) => d.Inputs[\"Dev / Force\"] * 2 + t; } return new V();";
        var provider = new CustomValuesProvider(new Scripts(("Doubled", code), ("Broken", "return new Nope();")),
            new[] { doubled, broken }, Array.Empty<IScriptCameraModel>(), Array.Empty<double>(), 0);
        // Compilation is awaited before Evaluate, so both results below come from the compiled or
        // failed scripts.
        await provider.CompileAndRunScriptsAsync();

        var inputs = new Dictionary<ProbeValueId, ComputedValue> { [ProbeValueId.CreateForInput("Dev", "Force")] = new ComputedValue(21) };
        var results = new Dictionary<ProbeValueId, ComputedValue>();
        provider.Evaluate(0.5, Array.Empty<IComputedProbe>(), Array.Empty<GalriNor.Types.Grid.CameraImageB>(), inputs, results);

        Assert.Equal(42.5, results[doubled].Value);
        Assert.Null(results[doubled].ErrorMessage);
        Assert.Null(results[broken].Value);
        Assert.Contains("Nope", results[broken].ErrorMessage);
    }
}

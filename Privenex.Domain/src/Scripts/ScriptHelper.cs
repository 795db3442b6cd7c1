/*
 * Wraps the Roslyn scripting API. Create builds a script from a document's code, references,
 * imports and globals type. Compile returns the diagnostics as text when there are errors, or null
 * otherwise, so a caller can check a script before running it. RunAsync executes the script and
 * returns its value, or throws.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.CSharp.Scripting.Hosting;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CodeAnalysis.Scripting.Hosting;

namespace Privenex.Domain.Scripts
{
    public static class ScriptHelper
    {
        /// <summary>
        /// Hidden member display limits each formatted diagnostic to its own text without listing
        /// object members.
        /// </summary>
        private static readonly PrintOptions PrintOptions = new PrintOptions { MemberDisplayFormat = MemberDisplayFormat.Hidden };

        /// <summary>
        ///     Create script
        /// </summary>
        /// <param name="script">Script document</param>
        public static Script<object> Create(CustomValueScriptDocument script)
        {
            var scriptOption = ScriptOptions.Default
                .WithReferences(script.AssemblyReferences)
                .WithImports(script.Imports);

            return CSharpScript.Create(script.Code, globalsType: script.GlobalsType, options: scriptOption);
        }

        /// <summary>
        /// The typed form lets RunAsync&lt;T&gt; return the script's final value as T.
        /// </summary>
        public static Script<T> Create<T>(CustomValueScriptDocument script)
        {
            var scriptOption = ScriptOptions.Default
                .WithReferences(script.AssemblyReferences)
                .WithImports(script.Imports);

            return CSharpScript.Create<T>(script.Code, globalsType: script.GlobalsType, options: scriptOption);
        }

        public static string Compile(Script script)
        {
            if (script is null)
            {
                throw new ArgumentNullException(nameof(script));
            }

            // If any diagnostic is an error, all diagnostics, warnings included, are joined one
            // per line; null means no errors, even when warnings exist.
            var res = script.Compile();
            if (res.Any(t => t.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Error))
            {
                return string.Join(Environment.NewLine, res.Select(o => FormatObject(o, PrintOptions)));
            }

            return null;
        }

        public static async Task<T> RunAsync<T>(Script<T> script, object globals = null,
            CancellationToken ct = default)
        {
            if (script is null)
            {
                throw new ArgumentNullException(nameof(script));
            }

            var state = await script
               .RunAsync(globals, e => true, ct)
               .ConfigureAwait(false);
            
            if (state.Exception != null)
            {
                throw state.Exception;
            }

            // A null result counts as failure, for example a script with no final expression; for
            // non-nullable value types T this check never triggers.
            if (state.ReturnValue == null)
            {
                throw new NullReferenceException($"The script did not return any value. The type '{typeof(T)}' expected.");
            }

            return state.ReturnValue;
        }

        private static string FormatObject(object o, PrintOptions options)
        {
            return CSharpObjectFormatter.Instance.FormatObject(o, options);
        }
    }
}

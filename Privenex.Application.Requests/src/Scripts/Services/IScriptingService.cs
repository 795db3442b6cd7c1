using System.Threading.Tasks;
using Privenex.Application.Requests.Scripts.Dtos;

namespace Privenex.Application.Requests.Scripts.Services {
    /// <summary>
    /// Compiles and runs script documents.
    /// </summary>
    public interface IScriptingService {
        /// <summary>
        /// Compiles the script; returns the compilation errors, empty when it compiles.
        /// </summary>
        string TryCompile(ScriptDocumentDto scriptDto);

        /// <summary>
        /// Runs the script and returns the value of type <typeparamref name="T"/> that it produces.
        /// </summary>
        Task<T> RunAsync<T>(ScriptDocumentDto scriptDto);
    }
}

/*
 * Defines two script exceptions: one that also holds a required error text, and one that carries
 * only a message.
 */
using System;

namespace Privenex.Domain.Scripts
{
    public class ScriptCompilationFailedException : Exception
    {
        private readonly string _compileErrors;
        /// <summary>
        /// A null error text throws ArgumentNullException instead of building the exception.
        /// </summary>
        public ScriptCompilationFailedException(string message, string compileErrors) : base(message) =>
            _compileErrors = compileErrors ?? throw new ArgumentNullException(nameof(compileErrors));

        /// <summary>
        /// Returns only the error text, so the message and stack trace are left out of this string.
        /// </summary>
        public override string ToString() => _compileErrors;
    }
    
    public class ScriptRunFailedException : Exception
    {
        public ScriptRunFailedException(string message) : base(message) { }
    }
}

namespace Privenex.Domain.Scripts
{
    /// <summary>
    /// Globals a script sees while it runs once after compiling.
    /// </summary>
    public class ScriptGlobals
    {
        public string ScriptFolder { get; set; }
    }
}

namespace Privenex.Domain.Scripts
{
    /// <summary>
    /// What a custom value script returns: evaluated once per frame, possibly in parallel with
    /// other scripts.
    /// </summary>
    public interface ICustomValueScript
    {
        double? Evaluate(double timestamp, ScriptData data);
    }
}

namespace Privenex.Domain.Methods.Values
{
    /// <summary>
    /// POCO struct containing a probe value with appropriate metadata.
    /// </summary>
    public struct ComputedValue
    {
        /// <summary>
        /// Whether this value is computed as the average of multiple frames (based on mode configuration).
        /// </summary>
        public bool IsAveraged;

        /// <summary>
        /// Whether this value is tared - i.e. relative from the taring value.
        /// </summary>
        public bool IsTared;

        /// <summary>
        /// Whether the probe values is considered triggering (based on mode configuration).
        /// </summary>
        public bool IsTriggered;

        /// <summary>
        /// The computed value.
        /// </summary>
        public double? Value;

        /// <summary>
        /// This is null unless computation failed; the constructor always leaves it null.
        /// </summary>
        public string? ErrorMessage;

        /// <summary>
        /// All flags start false, so a fresh value counts as not averaged, not tared and not
        /// triggered.
        /// </summary>
        public ComputedValue(double? value)
        {
            IsAveraged = false;
            IsTared = false;
            IsTriggered = false;
            Value = value;
            ErrorMessage = null;
        }
    }
}

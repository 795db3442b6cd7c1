/*
 * General application settings stored through DataContract serialization. New and deserialized
 * instances get the same treatment. SetDefaults runs first, in the constructor or before members
 * are read, and PostInitialize then repairs bad values and fills in missing parts. The serializer
 * skips constructors, so the two callbacks are what give a deserialized instance its defaults.
 */
namespace Privenex.Domain.Settings
{
    using System.Runtime.Serialization;
    using Common;

    [DataContract(Name = "GeneralSettings")]
    public class GeneralSettings : ISerializableEntity
    {
        /// <summary>
        /// UiRefreshRateHz is kept in the range 1 to 64. A value of zero or below becomes 5.
        /// </summary>
        private const int DefaultUiRefreshRateHz = 5;
        private const int MaxUiRefreshRateHz = 64;

        public GeneralSettings()
        {
            this.SetDefaults();
            this.PostInitialize();
        }

        public string Id => "General";

        public bool PreventSerialization { get; set; }

        #region Serializable values

        [DataMember(Name = nameof(CultureName))]
        public string CultureName { get; set; }

        [DataMember(Name = nameof(DecimalSeparator))]
        public string DecimalSeparator { get; set; }

        [DataMember(Name = nameof(KeyboardSettings))]
        public KeyboardSettings KeyboardSettings { get; set; }

        [DataMember(Name = "RemainingRecordingTimeSettings")]
        public RecordingSettings RecordingSettings { get; set; }

        [DataMember(Name = nameof(UiRefreshRateHz), IsRequired = false)]
        public int UiRefreshRateHz { get; set; }

        /// <summary>
        /// EmitDefaultValue false leaves a false flag out of the stored data, and a missing member
        /// reads back as false.
        /// </summary>
        [DataMember(Name = "verboseLogging", IsRequired = false, EmitDefaultValue = false)]
        public bool VerboseLogging { get; set; }

        /// <summary>
        /// The flag is stored inverted, so when the member is absent the field is false and
        /// HwAcceleration reports true.
        /// </summary>
        [DataMember(Name = "DisableHwAcceleration", IsRequired = false, EmitDefaultValue = false)]
        private bool _disableHwAcceleration;
        public bool HwAcceleration
        {
            get => !this._disableHwAcceleration;
            set => this._disableHwAcceleration = !value;
        }

        [DataMember(Name = "EnableOpenGlDebugging", IsRequired = false, EmitDefaultValue = false)]
        public bool OpenGlDebugging { get; set; }

        [DataMember(Name = nameof(BatchUpdatesInSeriesGraph), IsRequired = false)]
        public bool BatchUpdatesInSeriesGraph { get; set; }

        #endregion

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
            => this.SetDefaults();

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
            => this.PostInitialize();

        private void SetDefaults()
        {
            // This runs before deserialization, so data without the member keeps true instead of
            // the bool default false.
            this.BatchUpdatesInSeriesGraph = true;
        }

        private void PostInitialize()
        {
            // A separator longer than one character is dropped to null. A single character, an
            // empty string or null is kept.
            if (this.DecimalSeparator != null
                && this.DecimalSeparator.Length > 1)
            {
                this.DecimalSeparator = null;
            }

            // Older data may lack these nested objects, so fresh defaults replace null.
            if (this.KeyboardSettings == null)
            {
                this.KeyboardSettings = new KeyboardSettings();
            }

            if (this.RecordingSettings == null)
            {
                this.RecordingSettings = new RecordingSettings();
            }

            // Worked values: 0 or -3 become 5, 100 becomes 64, and 30 is kept.
            if (this.UiRefreshRateHz <= 0)
            {
                this.UiRefreshRateHz = DefaultUiRefreshRateHz;
            }

            if (this.UiRefreshRateHz > MaxUiRefreshRateHz)
            {
                this.UiRefreshRateHz = MaxUiRefreshRateHz;
            }
        }
    }
}

/*
 * Holds the general settings carried by SetGeneralSettings and returned by GetGeneralSettings, and
 * picks culture-specific font families from the culture name. KeyCombinationDto stores a shortcut
 * as a key code and a modifier code, compared by value.
 */
using System;

namespace Privenex.Application.Requests.Settings.Dtos
{
    public struct KeyCombinationDto : IEquatable<KeyCombinationDto>
    {
        public uint Win32KeyCode { get; set; }
        public uint Win32Modifiers { get; set; }

        public bool Equals(KeyCombinationDto other)
        {
            return Win32KeyCode == other.Win32KeyCode && Win32Modifiers == other.Win32Modifiers;
        }
        public override bool Equals(object obj)
        {
            return obj is KeyCombinationDto dto && Equals(dto);
        }
        /// <summary>
        /// Unchecked, so casting large uint values and the multiply wrap around instead of
        /// throwing. Example: key code 65 with modifiers 2 gives 65*397 = 25805, then 25805 XOR 2 =
        /// 25807.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (int)Win32KeyCode;
                hashCode = (hashCode * 397) ^ (int)Win32Modifiers;
                return hashCode;
            }
        }
    }

    public class GeneralSettingsDto
    {
        private const string SimSunFontName = "SimSun";

        public string CultureName { get; set; }
        public string DecimalSeparator { get; set; }
        public string CultureSpecificFontFamily
        {
            // Compares the culture name exactly and case-sensitively, so only "zh" yields SimSun;
            // "zh-CN" or null yield null.
            get
            {
                if (CultureName == "zh")
                    return SimSunFontName;
                return null;
            }
        }
        public string SkiaSharpCultureSpecificFontFamily
        {
            // Like CultureSpecificFontFamily, but also returns SimSun for "ja"; any other name,
            // including null, gives null.
            get
            {
                switch (CultureName)
                {
                    case "zh":
                    case "ja":
                        return SimSunFontName;
                    default:
                        return null;
                }
            }
        }
        public KeyCombinationDto StartMeasurementShortcut { get; set; }
        public KeyCombinationDto StopMeasurementShortcut { get; set; }
        public KeyCombinationDto DetectMarkersShortcut { get; set; }
        public int CautionMin { get; set; }
        public int CriticalMin { get; set; }
        public int MaxBufferMemoryMb { get; set; }
        public double PreTriggerRecordingDelaySeconds { get; set; }
        public double ComputationQueueLengthSeconds { get; set; }
        public int UiRefreshRateHz { get; set; }
        public bool VerboseLogging { get; set; }
        public bool HwAcceleration { get; set; }
        public bool OpenGlDebugging { get; set; }
        public bool BatchUpdatesInSeriesGraph { get; set; }
    }
}

/*
 * Keyboard shortcuts for starting and stopping measurement and for detecting markers. Each is
 * stored as a Win32 key code plus a modifier bit mask. KeyCombination is a struct, so a shortcut
 * that was never set reads as both codes zero.
 */
namespace Privenex.Domain.Settings
{
    using System.Runtime.Serialization;

    [DataContract(Name = "KeyCombination")]
    public struct KeyCombination
    {
        [DataMember(Name = nameof(Win32KeyCode))]
        public uint Win32KeyCode { get; set; }
        [DataMember(Name = nameof(Win32ModifierCodes))]
        public uint Win32ModifierCodes { get; set; }
    }

    [DataContract(Name = "KeyboardSettings")]
    public class KeyboardSettings
    {
        [DataMember(Name = nameof(StartMeasurementShortcut))]
        public KeyCombination StartMeasurementShortcut { get; set; }

        [DataMember(Name = nameof(StopMeasurementShortcut))]
        public KeyCombination StopMeasurementShortcut { get; set; }

        [DataMember(Name = nameof(DetectMarkersShortcut))]
        public KeyCombination DetectMarkersShortcut { get; set; }
    }
}

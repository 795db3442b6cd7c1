using System;

namespace Utility.Messaging.Protocols.HpVideo
{
    /// <summary>
    /// The one-character commands; each value is the character sent. Both stop characters are understood.
    /// </summary>
    public enum HpVideoOneCharMessageName
    {
        SearchTargets = 'F',
        SetTargetsManually = 'M',
        TargetsSetManually = 'm',
        StartMeasuring = 'S',
        StopMeasuring0 = 'T',
        StopMeasuring1 = 't',
        RequestValues = 'V'
    }

    /// <summary>
    /// Prefix characters of the values in a values line: L(extension), Q(transversal strain),
    /// A(second extension), B(second transversal strain).
    /// </summary>
    public enum HpVideoValueName
    {
        ExtensionMm = 'L',
        TransversalStrain = 'Q',
        SecondExtensionMm = 'A',
        SecondTransversalStrain = 'B'
    }

    /// <summary>
    /// Which values a values line carries.
    /// </summary>
    [Flags]
    public enum HpVideoOutputFlags
    {
        None = 0,
        ExtensionMm = 1,
        TransversalStrain = 2,
        SecondExtensionMm = 4,
        SecondTransversalStrain = 8
    }
}

/*
 * Checks that enum values get their display text from a CanvasDisplay name, then the field name,
 * and finally the plain formatting for combined or undefined values.
 */
using System;
using Xunit;

namespace WpfCanvas.Utils.Tests;

public class CanvasLocalizationHelperTests
{
    /// <summary>
    /// With Flags, a value made of several set bits formats as a comma-joined list of names.
    /// </summary>
    [Flags]
    private enum ValueType
    {
        [CanvasDisplay(Name = "Strain")] Strain = 1,
        Displacement = 2,
    }

    [Fact]
    public void GetCanvasDescription_UsesTheAttributeNameElseTheEnumName()
    {
        Assert.Equal("Strain", ValueType.Strain.GetCanvasDescription());
        // Called in both extension and static form; the results match.
        Assert.Equal("Displacement", CanvasLocalizationHelper.GetCanvasDescription(ValueType.Displacement));
    }

    [Fact]
    public void GetCanvasDescription_FallsBackForValuesWithoutAField()
    {
        Assert.Equal("Strain, Displacement", (ValueType.Strain | ValueType.Displacement).GetCanvasDescription());
        // 8 matches no field, so its number is shown.
        Assert.Equal("8", ((ValueType)8).GetCanvasDescription());
    }
}

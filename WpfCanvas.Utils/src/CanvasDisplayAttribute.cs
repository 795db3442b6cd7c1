/*
 * Tags fields or properties with a name that GetCanvasDescription returns for enum members.
 */
using System;

namespace WpfCanvas.Utils;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class CanvasDisplayAttribute : Attribute
{
    /// <summary>
    /// Unset stays null, and GetCanvasDescription then returns null rather than the member name.
    /// </summary>
    public string Name { get; set; }
} 

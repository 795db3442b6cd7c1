/*
 * Turns a raw analog reading into the channel's value. It passes the reading to a mapping object
 * built from the channel's fixed analog and digital bounds, then stores the result as LastValue.
 */
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Devices.Devices.Channels;


public class AnalogInputChannel(
    string name, 
    double analogMinValue, double analogMaxValue, 
    double digitalMinValue, double digitalMaxValue) 
    : InputChannel(name)
{
    public double AnalogMinValue { get; } = analogMinValue;
    public double AnalogMaxValue { get; } = analogMaxValue;
    
    public double DigitalMinValue { get; } = digitalMinValue;
    public double DigitalMaxValue { get; } = digitalMaxValue;

    /// <summary>
    /// A new mapping object is built on every call from the four bounds, which never change after
    /// construction. The result of its GetY call replaces LastValue.
    /// </summary>
    public void UpdateLastValueFromAnalogValue(double dataScaled)
    {
        var linearInterpolation = new LinearInterpolation1D(AnalogMinValue, AnalogMaxValue, DigitalMinValue, DigitalMaxValue);
        LastValue = linearInterpolation.GetY(dataScaled);
    }
}

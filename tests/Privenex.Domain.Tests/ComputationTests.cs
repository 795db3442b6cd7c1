/*
 * Tests three computation pieces on small hand-made inputs: the frequency finder on a sampled
 * sine, the aggregate transformer, and the unified min/max provider. The transformer test runs
 * values through its averaging window, its tare and its trigger threshold, one call at a time.
 * Each step is checked against an expected value traced by hand. The min/max test extends one
 * value type's range several times, including with null.
 */
using System.Numerics;
using Privenex.Domain.Computation;
using Privenex.Domain.Computation.Transformers;
using Privenex.Domain.Methods.Values;
using Xunit;

namespace Privenex.Domain.Tests;

public class ComputationTests
{
    [Fact]
    public void ProminentFrequencyFinder_FindsTheFrequencyOfASampledSine()
    {
        const int n = 64;
        const double dt = 0.01;
        // 8 periods over 64 samples: 8 / (64 * 0.01 s) = 12.5 Hz.
        var samples = Enumerable.Range(0, n).Select(i => new Complex(Math.Sin(2 * Math.PI * 12.5 * i * dt), 0)).ToArray();

        // The first argument is the span from the first sample to the last, (64 - 1) * 0.01 = 0.63
        // s, and a span of 0 throws.
        var info = ProminentFrequencyFinder.FindFrequencyReal((n - 1) * dt, samples, 1);

        Assert.Equal(12.5, info.FreqHz, 6);
        Assert.Equal(0.5, info.Amplitude, 6);
        Assert.Throws<ArgumentOutOfRangeException>(() => ProminentFrequencyFinder.FindFrequencyReal(0, samples, 1));
    }

    [Fact]
    public void Transformer_AveragesOverItsInterval_TaresAtStart_AndTriggersAtThreshold()
    {
        // Key "a" gets a 1 s averaging window, a tare that is switched on, and a trigger at values
        // of 3 or more.
        var transformer = new AggregateValuesTransformer<string>(
            new Dictionary<string, double> { ["a"] = 1.0 },
            new Dictionary<string, (double, bool)> { ["a"] = (0, true) },
            new Dictionary<string, (double, ThresholdConditionType)> { ["a"] = (3, ThresholdConditionType.GreaterOrEqual) });

        double? Next(double t, double v)
        {
            var values = new Dictionary<string, ComputedValue> { ["a"] = new ComputedValue(v) };
            transformer.Transform(t, values);
            // Each step also checks that the trigger flag matches whether the transformed value
            // reached the threshold of 3.
            Assert.Equal(values["a"].Value >= 3, values["a"].IsTriggered);
            return values["a"].Value;
        }

        Assert.Equal(0, Next(0.0, 10));       // first value becomes the tare
        Assert.Equal(1, Next(0.5, 12));       // average of 10 and 12, minus 10
        Assert.Equal(4, Next(1.2, 16));       // 10 dropped out of the 1 s window: (12 + 16) / 2 - 10
        transformer.ToggleTare("a");          // switching the tare off restores raw averages
        // At t = 1.4 the window still holds the samples from 0.5 and 1.2, so the raw average is
        // (12 + 16 + 18) / 3 = 46 / 3, about 15.33.
        Assert.Equal(46.0 / 3, Next(1.4, 18)!.Value, 9);
        // Repeating the timestamp 1.4 throws, so timestamps have to keep increasing.
        Assert.Throws<ArgumentOutOfRangeException>(() => Next(1.4, 1));
    }

    [Fact]
    public void UnifiedMinMax_ExtendsTheRangeOfEachValueType()
    {
        var provider = new UnifiedMinMaxValueProvider();
        provider.ExtendValue(ColoredSegmentValueType.Strain, new GalriNor.Types.Geometry.Range2D(1, 2));
        provider.ExtendValue(ColoredSegmentValueType.Strain, new GalriNor.Types.Geometry.Range2D(-1, 1.5));
        // A null range leaves the stored range unchanged.
        provider.ExtendValue(ColoredSegmentValueType.Strain, null);

        var range = provider.GetValueOrDefault(ColoredSegmentValueType.Strain)!.Value;
        Assert.Equal(-1, range.Start);
        Assert.Equal(2, range.End);
        // A value type that was never extended has no range at all.
        Assert.Null(provider.GetValueOrDefault(MapValueType.DeltaX));
    }
}

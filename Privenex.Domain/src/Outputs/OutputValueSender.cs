/*
 * Declares a disposable sender that takes computed output values, extended per-probe value arrays,
 * the value converter and the tracked probes, together with a factory that builds such a sender
 * from output value configs.
 */
using System;
using System.Collections.Generic;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes;

namespace Privenex.Domain.Outputs
{
  public interface IValuesSender : IDisposable
  {
    void SendValues(IReadOnlyDictionary<ProbeValueId, ComputedValue> outputValues,
      IReadOnlyDictionary<ProbeValueId, double?[]> extendedValues,
      IValueConverter converter, IReadOnlyCollection<IComputedProbe> trackedProbes);
  }

  public interface IValueSenderFactory
  {
    IValuesSender Create(IReadOnlyCollection<OutputValueConfig> outputValueConfigs);
  }
}

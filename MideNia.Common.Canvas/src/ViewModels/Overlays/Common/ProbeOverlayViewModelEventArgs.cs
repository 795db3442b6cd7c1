using System;
using MideNia.Common.Canvas.ViewModels.Probes.Common;

namespace MideNia.Common.Canvas.ViewModels.Overlays.Common
{
  /// <summary>
  /// Probe add event argument type.
  /// </summary>
  public class ProbeAddedEventArgs : EventArgs
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public ProbeAddedEventArgs(IProbeViewModel newProbe)
    {
      // The probe passed in is kept as given; the constructor does not check it for null.
      NewProbe = newProbe;
    }

    
    /// <summary>
    /// New probe view model.
    /// </summary>
    public IProbeViewModel NewProbe { get; }
  }



  /// <summary>
  /// Probe remove event argument type.
  /// </summary>
  public class ProbeRemovedEventArgs : EventArgs
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public ProbeRemovedEventArgs(IProbeViewModel oldProbe)
    {
      // The removed probe is kept as given; the constructor does not check it for null.
      OldProbe = oldProbe;
    }


    /// <summary>
    /// Removed probe view model.
    /// </summary>
    public IProbeViewModel OldProbe { get; }
  }
}

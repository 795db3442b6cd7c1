using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.Values;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Computation
{
	/// <summary>
	/// Data queued for the computation. Stores original images (which cannot be modified), input values and also time stamps when images were acquired in seconds.
	/// </summary>
	internal sealed class RealtimeComputedData : IDisposable
	{
		/// <summary>
		/// Each image is retained, so this object holds its own reference and must be disposed to
		/// release it.
		/// </summary>
		public RealtimeComputedData(IReadOnlyCollection<CameraImageB> images, Dictionary<ProbeValueId, ComputedValue> inputValues, int frameId, double absoluteTimeStampSec, double relativeTimeStampSec)
		{
			this.Images = images.Select(img => img.Retain()).ToDisposableList();
			this.InputValues = inputValues;
			this.FrameId = frameId;
			this.AbsoluteTimeStampSec = absoluteTimeStampSec;
			this.RelativeTimeStampSec = relativeTimeStampSec;
		}

		public DisposableList<CameraImageB> Images { get; }

		public Dictionary<ProbeValueId, ComputedValue> InputValues { get; }

		public int FrameId { get; }

		public double AbsoluteTimeStampSec { get; }

		public double RelativeTimeStampSec { get; }

		public void Dispose()
		{
			this.Images.Dispose();
		}
	}
}

/*
 * Holds a read-only list of stereo estimates behind the estimates interface. A null list is
 * rejected, and the list is stored as given rather than copied.
 */
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Tracking.Search.Stereo;
using System;
using System.Collections.Generic;

namespace Privenex.Application.Calibration.Services
{
    public class StereoEstimates : IStereoEstimates
    {
        public StereoEstimates(IReadOnlyList<IStereoEstimate> estimates)
        {
            this.Estimates = estimates ?? throw new ArgumentNullException(nameof(estimates));
        }

        public IReadOnlyList<IStereoEstimate> Estimates
        {
            get;
        }
    }
}

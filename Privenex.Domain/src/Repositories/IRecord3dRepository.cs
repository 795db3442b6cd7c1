/*
 * Record repository that adds loading and saving of stereo estimate data by record name.
 */
using Privenex.Domain.Methods;

namespace Privenex.Domain.Repositories;

public interface IRecord3dRepository : IRecordRepository
{
    StereoEstimateData LoadStereoEstimateData(string recordName);

    void SaveStereoEstimateData(string recordName, StereoEstimateData stereoEstimateData);
}

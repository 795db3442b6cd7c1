/*
 * Reports whether at least one stored input device configuration is active, but only when the
 * license grants the index-detection feature; otherwise the answer is always false.
 */
using Privenex.Application.Requests.Devices.Queries;
using Privenex.Domain.Devices;
using Privenex.Domain.Repositories;
using MediatR;
using Sentinel.Licensing;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries
{
  public class IsAnyInputDeviceActiveHandler:
    IQueueableRequestHandler<IsAnyInputDeviceActive, bool>
  {
    private readonly IRepository<IInputConfiguration> _repository;
    private readonly ILicenseManager _licenseManager;

    public IsAnyInputDeviceActiveHandler(
      IRepository<IInputConfiguration> repository,
      ILicenseManager licenseManager)
    {
      _repository = repository
                    ?? throw new ArgumentNullException(nameof(repository));

      _licenseManager = licenseManager
                        ?? throw new ArgumentNullException(nameof(licenseManager));
    }
    public Task<bool> Handle(IsAnyInputDeviceActive request, CancellationToken cancellationToken)
    {
      if (_licenseManager.IsFeatureAvailable(Feature.IndexDetection))
      {
        // is any device activ?
        var all = _repository.FindAll();
        foreach (var configurationName in all)
        {
          var configuration = _repository.Load(configurationName);

          // The search stops at the first active configuration, so later configurations are not
          // loaded.
          if (configuration.IsActive)
            return Task.FromResult(true);
        }

      }
      // Reached when the feature is unavailable, the repository lists no configurations, or none
      // of them is active.
      return Task.FromResult(false);
    }
  }
}

/*
 * Provides the shared logic for handlers that describe a realtime method file, with the
 * calibration type T determining which calibration repository is used. Derived handlers supply the
 * matching repositories and call the protected Handle. Handle loads the realtime method with its
 * calibration, gathers the method file path, the calibration file's last write time, input and
 * output device descriptions and whether any records exist, then passes everything to
 * RealtimeMethodFileInfoAssembler to build the DTO.
 */
using System;
using System.Linq;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Devices;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Services.Accounts;

namespace Privenex.Application.Methods.Queries
{
    public abstract class GetRealtimeMethodFileInfoHandlerBase<T> where T : class, ICalibration
    {
        private readonly InputDeviceLocator _inputDeviceLocator;
        private readonly OutputDeviceLocator _outputDeviceLocator;
        private readonly IDomainApp _domainApp;
        private readonly ILoginService _loginService;
        private readonly IRealtimeMethodRepository _realtimeMethodRepository;
        private readonly IOfflineMethodRepository _offlineMethodRepository;
        private readonly IRepository<T> _calibrationRepository;

        protected GetRealtimeMethodFileInfoHandlerBase(InputDeviceLocator inputDeviceLocator, OutputDeviceLocator outputDeviceLocator, IDomainApp domainApp, ILoginService loginService, IRealtimeMethodRepository realtimeMethodRepository, IOfflineMethodRepository offlineMethodRepository, IRepository<T> calibrationRepository)
        {
            _inputDeviceLocator = inputDeviceLocator ?? throw new ArgumentNullException(nameof(inputDeviceLocator));
            _outputDeviceLocator = outputDeviceLocator ?? throw new ArgumentNullException(nameof(outputDeviceLocator));
            _domainApp = domainApp ?? throw new ArgumentNullException(nameof(domainApp));
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _realtimeMethodRepository = realtimeMethodRepository ?? throw new ArgumentNullException(nameof(realtimeMethodRepository));
            _offlineMethodRepository = offlineMethodRepository ?? throw new ArgumentNullException(nameof(offlineMethodRepository));
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }

        /// <summary>
        /// Runs synchronously; any failure from the repositories propagates to the caller
        /// unchanged.
        /// </summary>
        protected RealtimeMethodFileInfoDto Handle(GetRealtimeMethodFileInfo request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A new assembler is built on each call, so it sees the cameras available at the time
            // of the request.
            var assembler = new RealtimeMethodFileInfoAssembler(_domainApp.AvailableCameras, _loginService);

            // load the record repository
            var recordRepository = _offlineMethodRepository.CreateRecordRepository(request.MethodId);

            // load the realtime method from file, including the calibration
            var method = _realtimeMethodRepository.Load(request.MethodId);

            // Loading is expected to attach the calibration; its Issues are passed to the
            // assembler at the end.
            if (method.MethodConfig.Calibration == null)
            {
                throw new InvalidOperationException("Logic error - calibration was not assigned to a method on load.");
            }

            var methodFilePath = _realtimeMethodRepository.GetEntityFilePath(request.MethodId);
            // The value passed as the method creation time is the last write time of the
            // calibration entity, looked up in the T repository by the method's calibration name.
            var methodCreationTime = _calibrationRepository.GetEntityLastWriteTime(method.MethodConfig.CalibrationName);
            var inputDeviceInfoDtos = RealtimeMethodFileInfoAssembler.CreateInputDeviceInfoDtos(_inputDeviceLocator);
            var outputDeviceInfoDtos = RealtimeMethodFileInfoAssembler.CreateOutputDeviceInfoDtos(_outputDeviceLocator);

            // retrieve information about already recorded data from the records repository
            var hasAnyData = recordRepository.FindAll().Any();

            // hasAnyData is true as soon as the record repository yields one record name; Any
            // stops enumerating at the first one.
            return assembler.RealtimeMethodToFileInfoDto(method, methodFilePath, methodCreationTime, inputDeviceInfoDtos, outputDeviceInfoDtos, hasAnyData, method.MethodConfig.Calibration.Issues);
        }
    }
}

/*
 * Builds the file-info DTO that describes a realtime method. The base fields come from the
 * inherited AssembleMethodFileInfoDto. On top of those it records whether every camera in the
 * method's calibration was connected when this assembler was created, and attaches only the input
 * and output devices the method references. It also adds post-processing, admin-login and
 * calibration-issue flags. Static helpers build device-info arrays by resolving each registered
 * input or output name through a locator delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Cameras;
using Privenex.Domain.Devices;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Outputs;
using GalriNor.Calibration.Mono2D.LegacyInfo;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Services.Accounts;
using Utils.Common.Extensions;


namespace Privenex.Application.Methods.Dtos;

internal class RealtimeMethodFileInfoAssembler : MethodFileInfoAssembler
{
	public RealtimeMethodFileInfoAssembler(IReadOnlyCollection<CameraDevice> availableCameras, ILoginService loginService)
	{
		// The connected camera IDs are captured once here. Cameras that connect later are not seen
		// by this instance.
		_connectedCameraIds = availableCameras.Select((CameraDevice cam) => cam.Id).ToList();
		_loginService = loginService ?? throw new ArgumentNullException("loginService");
	}

	public RealtimeMethodFileInfoDto RealtimeMethodToFileInfoDto(RealtimeMethod realtimeMethod, string methodPath, DateTime calibrationModificationTime, IEnumerable<DeviceInfoDto> inputDeviceInfos, IEnumerable<DeviceInfoDto> outputDeviceInfos, bool hasRecordedData, LegacyCalibrationIssues calibrationIssues)
	{
		if (inputDeviceInfos == null)
		{
			throw new ArgumentNullException("inputDeviceInfos");
		}
		if (outputDeviceInfos == null)
		{
			throw new ArgumentNullException("outputDeviceInfos");
		}
		// The calibration must already be loaded on the method config before this call; otherwise
		// it throws InvalidOperationException.
		var calibrationInfo = realtimeMethod.MethodConfig.GetCalibrationInfo();
		if (calibrationInfo == null)
		{
			throw new InvalidOperationException("Calibration not loaded for method: " + realtimeMethod.Id);
		}

		string calibrationName = realtimeMethod.MethodConfig.CalibrationName;
		RealtimeMethodFileInfoDto realtimeMethodFileInfoDto = new RealtimeMethodFileInfoDto(realtimeMethod.Id, methodPath, calibrationName, calibrationInfo.UnitName);
		AssembleMethodFileInfoDto(realtimeMethodFileInfoDto, realtimeMethod, calibrationModificationTime, false);
		realtimeMethodFileInfoDto.AllCamerasConnected = AreAllCamerasConnected(calibrationInfo);

		realtimeMethodFileInfoDto.InputOutputDevices.AddRange(GetInputDeviceInfoDto(realtimeMethod.InputValues, inputDeviceInfos));
		realtimeMethodFileInfoDto.InputOutputDevices.AddRange(GetOutputDeviceInfoDto(realtimeMethod.OutputValues, outputDeviceInfos));

		realtimeMethodFileInfoDto.CanPostProcess = hasRecordedData;
		realtimeMethodFileInfoDto.IsAdminLoggedIn = _loginService.IsAdminLoggedIn;
		realtimeMethodFileInfoDto.CalibrationIssues = calibrationIssues.ConvertTo<LegacyCalibrationIssuesDto>();
		return realtimeMethodFileInfoDto;
	}

	private bool AreAllCamerasConnected(Privenex.Domain.Calibrations.CalibrationInfoBase calibrationInfo)
	{
		if (calibrationInfo == null)
		{
			throw new ArgumentNullException("calibrationInfo");
		}

		// Except leaves the calibration cameras that are not connected. For example, calibration
		// {A,B} with connected {A,C} leaves {B}, giving false. A calibration with no cameras gives
		// true.
		return !calibrationInfo.CameraIds.Except(_connectedCameraIds).Any();
	}

	private static IEnumerable<DeviceInfoDto> GetInputDeviceInfoDto(IReadOnlyCollection<InputValueConfig> inputValues, IEnumerable<DeviceInfoDto> deviceInfos)
	{
		if (inputValues == null)
		{
			throw new ArgumentNullException("inputValues");
		}
		if (deviceInfos == null)
		{
			throw new ArgumentNullException("deviceInfos");
		}

		// A device is kept if any input's ProbeId starts with its name, so device "Gauge" matches
		// probe "Gauge1". The filter is deferred and runs when AddRange enumerates it.
		return deviceInfos.Where((DeviceInfoDto info) => inputValues.Any((InputValueConfig inputValue) => inputValue.Id.ProbeId.StartsWith(info.DeviceName)));
	}

	private static IEnumerable<DeviceInfoDto> GetOutputDeviceInfoDto(IReadOnlyCollection<OutputValueConfig> outputValues, IEnumerable<DeviceInfoDto> deviceInfos)
	{
		if (outputValues == null)
		{
			throw new ArgumentNullException("outputValues");
		}
		if (deviceInfos == null)
		{
			throw new ArgumentNullException("deviceInfos");
		}

		// Output devices use an exact name match, unlike the input prefix match. Distinct removes
		// repeated names from outputs that share a device.
		IEnumerable<string> deviceNames = outputValues.Select((OutputValueConfig outputValue) => outputValue.Id.DeviceName).Distinct();
		return deviceInfos.Where((DeviceInfoDto info) => deviceNames.Contains(info.DeviceName));
	}

	public static DeviceInfoDto[] CreateInputDeviceInfoDtos(InputDeviceLocator deviceLocator)
	{
		if (deviceLocator == null)
		{
			throw new ArgumentNullException("deviceLocator");
		}

		string[] allNames = InputDeviceNames.GetAllNames();
		DeviceInfoDto[] deviceInfoDtos = new DeviceInfoDto[allNames.Length];
		for (int i = 0; i < deviceInfoDtos.Length; i++)
		{
			// The locator is called once per registered name, and the array keeps the order of
			// GetAllNames.
			IInputDevice inputDevice = deviceLocator(allNames[i]);
			// Input entries always pass true as the second argument. Output entries pass each
			// device's IsRunning instead.
			deviceInfoDtos[i] = new DeviceInfoDto(inputDevice.Name, true);
		}

		return deviceInfoDtos;
	}

	public static DeviceInfoDto[] CreateOutputDeviceInfoDtos(OutputDeviceLocator deviceLocator)
	{
		if (deviceLocator == null)
		{
			throw new ArgumentNullException("deviceLocator");
		}

		string[] allNames = OutputDeviceNames.GetAllNames();
		DeviceInfoDto[] deviceInfoDtos = new DeviceInfoDto[allNames.Length];
		for (int i = 0; i < deviceInfoDtos.Length; i++)
		{
			IOutputDevice outputDevice = deviceLocator(allNames[i]);
			deviceInfoDtos[i] = new DeviceInfoDto(outputDevice.Name, outputDevice.IsRunning);
		}

		return deviceInfoDtos;
	}

    #region private fields
	private readonly List<string> _connectedCameraIds;
	private readonly ILoginService _loginService;
    #endregion

}

/*
 * Description step for 2D methods. It registers itself as SharedData.DescriptionStep, where the
 * camera setup step reads the selected calibration and plane distance. It answers the base class's
 * requests for calibration lists, calibration details and existing method names with 2D MediatR
 * queries. It turns the entered values into a Method2dConfigDto.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using MideNia.Common.Wizard;
using MediatR;
using Utils.Wpf.Ui.Dialogs;
using MideNia.MethodDefinition.Resources;

namespace MideNia.MethodDefinition.ViewModels.Steps
{
	public class Method2dDescriptionStepVm : MethodDescriptionStepVm<SharedMethod2dWizardData>,
		IMethod2dDescriptionStepVm
	{
		public Method2dDescriptionStepVm(
			IDialogService dialogService,
			IMediator mediator,
			StepperWizardSharedDataLocator dataLocator)
			: base(dialogService, mediator, dataLocator)
		{
			SharedData.DescriptionStep = this;
		}


		protected override async Task<List<FileInfoDto>> GetAvailableCalibrationFileInfos()
		{
			return await Mediator.Send(new GetAllCalibrationFileInfos2D(false, true, false)).ConfigureAwait(true);
		}

		/// <summary>
		/// Returns null when the query finds no calibration info for the given name.
		/// </summary>
		protected override async Task<CalibrationFileInfoDto?> GetCameraCalibrationInfo(string calibrationName)
		{
			return await Mediator
				.Send(new GetCameraCalibrationFileInfo2D(calibrationName, false, false))
				.ConfigureAwait(true);
		}

		protected override async Task<IReadOnlyList<string>> GetExistingMethodNames()
		{
			return await Mediator.Send(new GetAllExistingMethodNames(false)).ConfigureAwait(true);
		}

		/// <summary>
		/// Name and calibration are required and throw with localized messages; distance, offset
		/// type and notes are copied as they are, and only the calibration's name is stored.
		/// </summary>
		public override MethodConfigDtoBase CreateDto()
		{
			if (MethodName is null)
			{
				throw new InvalidOperationException(Strings.MethodNameNotEntered);
			}

			if (SelectedCalibrationFileInfo is null)
			{
				throw new InvalidOperationException(Strings.CalibrationNotSelected);
			}

			var result = new Method2dConfigDto();
			result.MethodName = MethodName;
			result.CalibrationName = SelectedCalibrationFileInfo.Name;
			result.DistanceToMeasuringPlane = DistanceToMeasuringPlane;
			result.PlaneOffsetType = PlaneOffsetType;
			result.MethodNotes = MethodNotes;

			return result;
		}

		/// <summary>
		/// After the base reset, the specimen thickness or diameter is also set back to zero.
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();

			SpecimenThicknessOrDiameter = 0;
		}
	}
}

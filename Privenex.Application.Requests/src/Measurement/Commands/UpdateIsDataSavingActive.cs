/*
 * Method-specific command that turns data saving on or off for one method.
 */
using System;
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands
{
	public class UpdateIsDataSavingActive : IMethodSpecificRequest
	{
		public UpdateIsDataSavingActive(string associatedMethodId, bool isDataSavingActive)
		{
			// The argument named associatedMethodId is stored as MethodId; a null value throws
			// here.
			MethodId = associatedMethodId ?? throw new ArgumentNullException(nameof(associatedMethodId));
			IsDataSavingActive = isDataSavingActive;
		}

		#region Properties

		public string MethodId { get; }

		public bool IsDataSavingActive { get; }

		#endregion
	}
}

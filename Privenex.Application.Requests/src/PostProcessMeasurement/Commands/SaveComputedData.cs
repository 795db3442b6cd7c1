/*
 * Method-specific command that saves a method's computed data; the method id is required.
 */
using System;
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Commands;
using MediatR;
using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
	public class SaveComputedData : IMethodSpecificRequest
	{
		public SaveComputedData(string methodId) => MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));

		#region Properties

		public string MethodId { get; }

		/// <summary>
		/// This is the only settable property, so a progress dialog can be attached after
		/// construction, or left null.
		/// </summary>
		public IProgressDialog Progress { get; set; }

		#endregion
	}
}

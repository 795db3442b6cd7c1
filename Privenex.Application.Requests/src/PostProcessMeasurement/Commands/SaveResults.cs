/*
 * Method-scoped command that saves results under a name for the given method. A null method id is
 * rejected, while the name is not checked. The progress dialog is a settable, optional property,
 * so it can be attached after construction or left null.
 */
using Privenex.Application.Requests.Common.Requests;

using MediatR;

using System;

using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    public class SaveResults : IMethodSpecificRequest
    {
        public SaveResults(string methodId, string resultsName)
        {
            MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
            ResultsName = resultsName;
        }

        /// <inheritdoc />
        public string MethodId { get; }

        /// <summary>
        /// Gets the results name.
        /// </summary>
        public string ResultsName { get; }

        /// <summary>
        /// The progress dialog, if any.
        /// </summary>
        public IProgressDialog Progress { get; set; }
    }
}

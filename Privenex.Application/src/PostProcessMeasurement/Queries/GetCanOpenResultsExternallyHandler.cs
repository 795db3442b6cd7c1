/*
 * Reports whether the results point data file extension has a registered file association, for the
 * current user or for the whole machine, by reading the Windows registry.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Common;
using MediatR;
using Microsoft.Win32;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
    public class GetCanOpenResultsExternallyHandler : IQueueableRequestHandler<GetCanOpenResultsExternally, bool>
    {
        private readonly IAppFilePaths _appFilePaths;
        private const string FileAssociationPath = @"SOFTWARE\Classes\";

        public GetCanOpenResultsExternallyHandler(IAppFilePaths appFilePaths)
        {
            _appFilePaths = appFilePaths;
        }

        public Task<bool> Handle(GetCanOpenResultsExternally request, CancellationToken cancellationToken)
        {
            // The per-user hive is checked first, and the machine hive is consulted only when the
            // user has no association.
            if (HasFileAssociation(Registry.CurrentUser))
                return Task.FromResult(true);

            if (HasFileAssociation(Registry.LocalMachine))
                return Task.FromResult(true);

            return Task.FromResult(false);
        }

        /// <summary>
        /// Opens SOFTWARE\Classes\.&lt;extension&gt; read-only under the given hive, so for an
        /// extension abc the path is SOFTWARE\Classes\.abc. An association counts only when the
        /// key's default value is a non-blank string.
        /// </summary>
        private bool HasFileAssociation(RegistryKey key)
        {
            var fileKey = key.OpenSubKey($"{FileAssociationPath}.{_appFilePaths.ResultsPointDataFileExtension}");
            if (fileKey == null)
                return false;

            var defaultValue = fileKey.GetValue(null) as string;
            fileKey.Close();

            return !string.IsNullOrWhiteSpace(defaultValue);
        }
    }
}

/*
 * Answers the archive extensions query by wrapping the 2D and 3D method archive extensions from
 * the app file paths in a DTO, without reading anything from the request.
 */
using System;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
	/// <summary>
	/// Handles retrieving method archive extensions.
	/// </summary>
	public class GetMethodArchiveExtensionsHandler : IQueueableRequestHandler<GetMethodArchiveExtensions, MethodArchiveExtensionsDto>
	{
		private readonly IAppFilePaths _appFilePaths;

		public GetMethodArchiveExtensionsHandler(IAppFilePaths appFilePaths)
		{
			// A null file paths service is rejected at construction, so Handle can read it without
			// further checks.
			_appFilePaths = appFilePaths ?? throw new ArgumentNullException(nameof(appFilePaths));
		}

		public Task<MethodArchiveExtensionsDto> Handle(GetMethodArchiveExtensions request, System.Threading.CancellationToken cancellationToken)
		{
			return Task.FromResult(new MethodArchiveExtensionsDto(_appFilePaths.Method2dArchiveExtension, _appFilePaths.Method3dArchiveExtension));
		}
	}
}

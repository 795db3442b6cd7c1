/*
 * Creates a Windows shell shortcut that starts the running application's executable with a method
 * file name as its argument. The shortcut uses the executable's folder as its working directory
 * and takes the 2D or 3D method extension from the application file paths.
 */
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Common;
using MediatR;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles <see cref="CreateMethodShortcut"/>.
    /// </summary>
    public class CreateMethodShortcutHandler : IRequestHandler<CreateMethodShortcut>
    {
        private readonly IAppFilePaths _appFilePaths;

        public CreateMethodShortcutHandler(IAppFilePaths appFilePaths)
        {
            _appFilePaths = appFilePaths;
        }

        public Task Handle(CreateMethodShortcut request, CancellationToken cancellationToken)
        {
            // The entry assembly is the started program, so the shortcut relaunches the same
            // executable.
            var xmsPath = Assembly.GetEntryAssembly().Location;
            var appDir = Path.GetDirectoryName(xmsPath);

            var fileExtension = request.Is3dMethod ? _appFilePaths.Method3dFileExtension : _appFilePaths.Method2dFileExtension;
            // For example, method name A with extension x gives A.x, which is then wrapped in
            // quotes so that a name containing spaces stays a single argument.
            var arg = $"{request.MethodName}.{fileExtension}";

            var shell = new IWshRuntimeLibrary.WshShell();
            var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(request.ShortcutFilePath);
            shortcut.TargetPath = xmsPath;
            shortcut.WorkingDirectory = appDir;
            shortcut.Arguments = $"\"{arg}\"";
            shortcut.Save();

            return Task.CompletedTask;
        }
    }
}

/*
 * MediatR request with no result that names a shortcut file path, the method it points to and
 * whether that method is 3D; nothing is validated.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class CreateMethodShortcut : IRequest
{
	public CreateMethodShortcut(string shortcutFilePath, string methodName, bool is3dMethod)
	{
		ShortcutFilePath = shortcutFilePath;
		MethodName = methodName;
		Is3dMethod = is3dMethod;
	}

	public string ShortcutFilePath { get; }
	public string MethodName { get; }
	public bool Is3dMethod { get; }
}

/*
 * Name and path of a file. Name can be changed after construction and Path cannot; CanBeLoaded is
 * true here and is virtual so subclasses can override it.
 */
namespace Privenex.Application.Requests.Common.Dtos;

public class FileInfoDto
{
    #region Constructor

    public FileInfoDto(string name, string path)
    {
        Name = name;
        Path = path;
    }

    #endregion Constructor

    #region Methods

    public string Name { get; set; }

    public string Path { get; }

    public virtual bool CanBeLoaded => true;

    #endregion Methods
}

/*
 * File entry that failed to load; it keeps the load error text and overrides CanBeLoaded to return
 * false.
 */
namespace Privenex.Application.Requests.Common.Dtos;

public class ErrorFileInfoDto : FileInfoDto
{
    #region Constructor

    public ErrorFileInfoDto(string name, string path, string loadError)
        : base(name, path) => LoadError = loadError;

    #endregion Constructor

    #region Methods

    public string LoadError { get; }

    public override bool CanBeLoaded => false;

    #endregion Methods
}

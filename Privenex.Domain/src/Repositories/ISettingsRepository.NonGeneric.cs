namespace Privenex.Domain.Repositories;

/// <summary>
/// Any settings repository, whatever entity it holds; lets all of them be listed and moved
/// together.
/// </summary>
public interface ISettingsRepository : IRepository
{
}

using Privenex.Domain.Scripts;

namespace Privenex.Domain.Repositories;

/// <summary>Generic scripts (such as the probe-type detector) stored by their id.</summary>
public interface IGenericScriptRepository : IRepository<ScriptEntity>
{
}

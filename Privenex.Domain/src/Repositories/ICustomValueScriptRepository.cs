/*
 * Custom value script store that can also import from a file path.
 */
using Privenex.Domain.Scripts;

namespace Privenex.Domain.Repositories;

public interface ICustomValueScriptRepository : IRepository<CustomValueScriptEntity>
{
    void Import(string filePath);
}

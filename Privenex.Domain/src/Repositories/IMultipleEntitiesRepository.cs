/*
 * Lists stored entity names and checks whether a name exists.
 */
using System.Collections.Generic;

namespace Privenex.Domain.Repositories;

public interface IMultipleEntitiesRepository
{
    IEnumerable<string> FindAll();

    bool Contains(string name);
}

using System;
using System.Collections.Generic;
using System.Threading;

namespace Privenex.Domain.Repositories;

/// <summary>
/// Legacy paths are reported separately so they can be migrated.
/// </summary>
public interface IOfflineMethodRepository : IMultipleEntitiesRepository
{
    string RepositoryFolder { get; }

    IRecordRepository CreateRecordRepository(string methodName);

    void Remove(string methodName);

    void Rename(string oldName, string newName);

    string GetMethodDataFolder(string methodName);

    /// <summary>
    /// Yields moved paths one by one and calls incrementProgressAction for each, and it can be
    /// cancelled through ct.
    /// </summary>
    IEnumerable<string> MoveRepository(string destinationPath, Action incrementProgressAction, CancellationToken ct);

    IEnumerable<string> FindAllLegacyMethodPaths();
}

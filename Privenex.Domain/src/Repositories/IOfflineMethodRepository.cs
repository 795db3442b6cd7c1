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

    string GetRecordFolder(string methodName, string recordName);

    /// <summary>The record's computed data folders, newest first.</summary>
    IEnumerable<string> GetAllComputedDataFolders(string methodName, string recordName);

    void RemoveComputedData(string methodName, string recordName, string computedDataName);

    /// <summary>The method's most recent record folder, or null when it has no record.</summary>
    string GetLatestRecordFolder(string methodName) => CreateRecordRepository(methodName).GetLatestRecordFolder(false);

    /// <summary>Whether the method has a record with data (cameraCount: cameras, or probes for 2D).</summary>
    bool HasRecordedData(string methodName, int cameraCount) => GetLatestRecordFolder(methodName) is string folder && CreateRecordRepository(methodName).HasRecordedData(System.IO.Path.GetFileName(folder));
}

/*
 * Migrates one legacy record of a method, 2D or 3D by flag, lists legacy record folders through a
 * record repository, and lists realtime methods that are legacy post-processable.
 */
using System.Collections.Generic;

namespace Privenex.Domain.Repositories.Services;

public interface ILegacyRecordsMigrationService
{
    void MigrateLegacyRecord(string methodName, string recordName, bool is3D);

    IEnumerable<string> GetAllLegacyRecordFolderPaths(IRecordRepository recordRepository);

    IEnumerable<string> GetLegacyPostProcessableRealtimeMethods(bool is3D);
}

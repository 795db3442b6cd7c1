/*
 * Per-method record store in which each named record has calibration details, named results
 * folders and its own folder paths. It builds on IRepository<OfflineMethod>, so loading a record
 * or its results yields an OfflineMethod. IOfflineMethodRepository creates one per method name and
 * relies on it for its latest-record and recorded-data defaults.
 */
using System;
using System.Collections.Generic;

using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;

namespace Privenex.Domain.Repositories;

public interface IRecordRepository : IRepository<OfflineMethod>
{
    bool HasRecordedData(string recordName);

    string GetCalibrationFilePath(string recordName);

    DateTime GetCalibrationCreationTime(string recordName);

    void SaveCalibration(string recordName, ICalibration calibration);

    void RemoveResults(string recordName, string resultsName);

    void RemoveAllResults(string recordName);

    void RemoveAllResults();

    void RenameResults(string recordName, string oldResultsName, string newResultsName);

    string GetMethodName();

    string GetCalibrationName(string recordName);

    string GetRecordFolder(string recordName);

    string GetResultsFolder(string recordName, string resultsName);

    string GetNewRecordFolder();

    /// <summary>
    /// IOfflineMethodRepository.GetLatestRecordFolder passes false here, so legacy records are
    /// excluded there.
    /// </summary>
    string GetLatestRecordFolder(bool includeLegacyRecords);

    IEnumerable<string> GetAllResultsFolderNames(string recordName);

    /// <summary>The first of GetAllResultsFolderNames (newest first), or null when the record has no results.</summary>
    string GetLatestResultsFolderName(string recordName) => System.Linq.Enumerable.FirstOrDefault(GetAllResultsFolderNames(recordName));

    OfflineMethod LoadResults(string recordName, string resultsName);

    IEnumerable<string> FindAllLegacyRecordFolderPaths();
}

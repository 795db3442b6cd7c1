namespace Privenex.Domain.Methods.Values;

/// <summary>
/// POCO for results info, i.e. collection of needed metadata and file paths for results data
/// (values, measured points, etc.)
/// </summary>
public class ResultsInfo
{
    /// <summary>
    /// All four values are stored as given, with no null or path validation.
    /// </summary>
    public ResultsInfo(string resultsName, string pointDataFilePath, string inputValuesFilePath,
        string customValuesFilePath)
    {
        ResultsName = resultsName;
        PointDataFilePath = pointDataFilePath;
        InputValuesFilePath = inputValuesFilePath;
        CustomValuesFilePath = customValuesFilePath;
    }

    public string ResultsName { get; }
    public string PointDataFilePath { get; }
    public string InputValuesFilePath { get; }
    public string CustomValuesFilePath { get; }
}

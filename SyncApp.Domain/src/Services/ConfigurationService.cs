/*
 * Persists settings objects as XML files. LoadFromFile reads a file through StringTextSerializer
 * and falls back to a fresh default instance when the file is missing or cannot be read or parsed.
 * SaveToFile serializes an object and writes it, creating the parent folder first.
 */
using GalriNor.Types.Utilities;
using Serilog;

namespace SyncApp.Domain.Services;

public class ConfigurationService : IConfigurationService
{
    private readonly ILogger _logger;

    public ConfigurationService(ILogger logger)
    {
        _logger = logger;
    }

    public T LoadFromFile<T>(string configurationFilePath)
        where T : class, new()
    {
        // If propper configuration does not exist, create an empty object instead.
        if (!File.Exists(configurationFilePath))
        {
            return new T();
        }

        try
        {
            using StreamReader reader = new StreamReader(configurationFilePath);
            var fileString = reader.ReadToEnd();
            // Any read or deserialization failure is logged and swallowed here, so a caller gets a
            // usable default object and never an exception.
            return StringTextSerializer.FromXmlString<T>(fileString);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to load existing configuration from {configurationFilePath}.", configurationFilePath);
            return new T();
        }
    }

    public void SaveToFile<T>(T configuration, string configurationFilePath)
    {
        try
        {
            // A bare file name yields an empty directory, which is skipped so only the file is
            // written; unlike loading, failures surface as InvalidOperationException.
            string directory = Path.GetDirectoryName(configurationFilePath)!;
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using StreamWriter writer = new StreamWriter(configurationFilePath);
            writer.Write(StringTextSerializer.ToXmlString(configuration));
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Failed to save configuration to {configurationFilePath}.", ex);
        }
    }
}

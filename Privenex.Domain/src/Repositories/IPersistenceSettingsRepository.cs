/*
 * Loads and saves the single PersistenceSettings object, which takes no name.
 */
using Privenex.Domain.Settings;

namespace Privenex.Domain.Repositories;

public interface IPersistenceSettingsRepository
{
    PersistenceSettings Load();

    void Save(PersistenceSettings settings);
}

using Privenex.Domain.Common;

namespace Privenex.Domain.Repositories;

/// <summary>
/// Single-object settings store with an existence check, load or try-load, save and reset.
/// </summary>
public interface ISettingsRepository<T> : ISettingsRepository
    where T : class, ISerializableEntity
{
    bool Exists();

    T Load();

    T TryLoad();

    void Save(T settings);

    void Reset();
}

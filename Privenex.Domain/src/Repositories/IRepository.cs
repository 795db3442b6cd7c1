/*
 * The non-generic part holds the entity folder and its move; the generic part adds name-keyed
 * load, save, rename, remove and file-time queries.
 */
using System;

using Privenex.Domain.Common;

namespace Privenex.Domain.Repositories;

public interface IRepository
{
    string EntityFolder { get; }

    void MoveRepository(string destinationPath);
}

public interface IRepository<T> : IRepository, IMultipleEntitiesRepository
    where T : class, ISerializableEntity
{
    void MarkAsInvalid(string name);

    T Load(string name);

    T LoadAsReadOnly(string name);

    T TryLoad(string name);

    void Save(T entity);

    void SaveAs(string name, T entity);

    void Remove(string name);

    void Rename(string oldName, string newName);

    string GetEntityFilePath(string name);

    DateTime GetEntityLastWriteTime(string name);

    /// <summary>
    /// By default, reads the file-system creation time of GetEntityFilePath(name);
    /// File.GetCreationTime returns a fixed placeholder date instead of throwing when no file
    /// exists.
    /// </summary>
    DateTime GetEntityCreationTime(string name) => System.IO.File.GetCreationTime(GetEntityFilePath(name));

}

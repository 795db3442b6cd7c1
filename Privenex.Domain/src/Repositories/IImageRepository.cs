/*
 * Entity repository that also exposes an images folder, saves grid images by file name and clears
 * images by file name prefix; pixel types must be structs.
 */
using Privenex.Domain.Common;

using GalriNor.Types.Grid;

namespace Privenex.Domain.Repositories;

public interface IImageRepository<T> : IRepository<T>
    where T : class, ISerializableEntity
{
    string ImagesFolder { get; }

    void SaveImage<TImage>(IGridView<TImage> image, string imageFileName)
        where TImage : struct;

    void ClearImages(string filePrefix);
}

/*
 * File repository that reads and writes each entity as XML at the path given by GetEntityFilePath.
 * By default it uses the serializer passed to its constructor. The protected custom-serializer
 * methods let derived classes use the same file path with a different serializer, for example one
 * with other known types or surrogates.
 */
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Persistence.Repositories
{
    public abstract class XmlFileRepository<T> : FileRepository<T>
        where T : class, ISerializableEntity
    {
        protected XmlFileSerializer XmlFileSerializer { get; }

        protected XmlFileRepository(string dataFolder, string folderName, string fileExtension, XmlFileSerializer xmlFileSerializer) :
            base(dataFolder, folderName, fileExtension) =>
            this.XmlFileSerializer = xmlFileSerializer;

        public override T Load(string name) => LoadWithCustomSerializer(name, this.XmlFileSerializer);

        protected override void SaveImpl(string name, T entity) => SaveWithCustomSerializer(name, entity, this.XmlFileSerializer);

        protected T LoadWithCustomSerializer(string name, XmlFileSerializer fileSerializer)
        {
            var filePath = GetEntityFilePath(name);
            return fileSerializer.DeserializeData<T>(filePath);
        }

        protected void SaveWithCustomSerializer(string name, T entity, XmlFileSerializer fileSerializer)
        {
            var filePath = GetEntityFilePath(name);
            fileSerializer.SerializeData(filePath, entity);
        }
    }
}

/*
 * Wraps StringTextSerializer with a fixed surrogate provider and fixed known types. It reads and
 * writes either plain XML files or zip archives that hold a single XML entry. Both fields are set
 * only in the constructor, so the shared Default and StereoEstimatesSerializer instances can be
 * reused anywhere.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Persistence.Repositories
{
    [ImmutableObject(true)]
    public class XmlFileSerializer
    {
        public static readonly XmlFileSerializer Default = new XmlFileSerializer(null, null);
        public static readonly XmlFileSerializer StereoEstimatesSerializer = new XmlFileSerializer(LinAlgSurrogateProvider.Instance, null);

        private readonly ISerializationSurrogateProvider _surrogateProvider;

        /// <summary>
        /// Empty unless known types are given. ToList copies the given sequence, so later changes
        /// to the caller's collection do not affect this serializer.
        /// </summary>
        internal IReadOnlyList<Type> KnownTypes { get; } = Type.EmptyTypes;

        public XmlFileSerializer(ISerializationSurrogateProvider surrogateProvider, IEnumerable<Type> knownTypes = null)
        {
            _surrogateProvider = surrogateProvider;
            if (knownTypes != null)
                KnownTypes = knownTypes.ToList();
        }

        public TData DeserializeData<TData>(string filePath)
        {
            var xmlData = File.ReadAllText(filePath);
            return StringTextSerializer.FromXmlString<TData>(xmlData, KnownTypes, _surrogateProvider);
        }

        /// <summary>
        /// The entry inside the archive has the same name as the archive file. For example,
        /// "est.zip" is expected to contain an entry "est.zip".
        /// </summary>
        public TData DeserializeDataZip<TData>(string dataDir, string fileName)
            where TData : class
        {
            var zipPath = Path.Combine(dataDir, fileName);

            try
            {
                using var file = File.OpenRead(zipPath);
                var files = ZipArchiver.Read(file);
                return StringTextSerializer.FromXmlString<TData>(files[fileName], KnownTypes, _surrogateProvider);
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        public void SerializeData<TData>(string filePath, TData entity)
        {
            var xmlData = StringTextSerializer.ToXmlString(entity, KnownTypes, _surrogateProvider);
            File.WriteAllText(filePath, xmlData);
        }

        public void SerializeDataZip<TData>(string dataDir, string fileName, TData entity)
        {
            // Unlike SerializeData, this creates the target directory when it is missing.
            if (!Directory.Exists(dataDir))
                Directory.CreateDirectory(dataDir);

            var zipPath = Path.Combine(dataDir, fileName);

            var xmlData = StringTextSerializer.ToXmlString(entity, KnownTypes, _surrogateProvider);

            var data = new Dictionary<string, string> { { fileName, xmlData } };
            // File.Create replaces any existing archive, so the new zip holds only this one entry.
            using var file = File.Create(zipPath);
            ZipArchiver.Write(data, file);
        }
    }
}

/*
 * Implements entity loading and saving as XML text through StringTextSerializer, using KnownTypes
 * and SurrogateProvider. Derived classes set those two properties for their object graphs. The
 * same helpers are reused for other data files at arbitrary paths.
 */
using GalriNor.Types;
using GalriNor.Types.Utilities;
using Privenex.Domain.Common;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Privenex.Domain.Persistence.Repositories
{
	public abstract class SerializationFileRepositoryBase<T> : FileRepositoryBase<T>
		where T : class, ISerializableEntity
	{
		protected SerializationFileRepositoryBase(string dataFolder, string folderName, string fileExtension)
			: base(dataFolder, folderName, fileExtension)
		{ }

		/// <summary>
		/// Starts empty. Derived classes assign it before loading or saving when extra types must
		/// be known to the serializer.
		/// </summary>
		protected Type[] KnownTypes { get; set; } = new Type[0];
		protected ISerializationSurrogateProvider SurrogateProvider { get; set; }

		public override T Load(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			var filePath = GetEntityFilePath(name);
			// A missing file gives null rather than an exception.
			return DeserializeData<T>(filePath);
		}

		protected override void SaveImpl(string name, T entity)
		{
			var filePath = GetEntityFilePath(name);
			SerializeData(filePath, entity);
		}

		protected TData DeserializeData<TData>(string filePath)
		{
			if (!File.Exists(filePath))
				return default;

			using (var sr = new StreamReader(filePath))
			{
				var dataText = sr.ReadToEnd();
				return StringTextSerializer.FromXmlString<TData>(dataText, KnownTypes, SurrogateProvider);
			}
		}

		protected void SerializeData<TData>(string filePath, TData entity)
		{
			if (entity == null)
				throw new ArgumentNullException(nameof(entity), $"Logic error - cannot serialize null reference of type {typeof(TData)}.");

			// Any existing file is overwritten.
			using (var sw = new StreamWriter(filePath))
			{
				var text = StringTextSerializer.ToXmlString(entity, KnownTypes, SurrogateProvider);
				sw.Write(text);
			}
		}
	}
}

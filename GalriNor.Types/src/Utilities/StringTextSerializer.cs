/*
 * Converts objects to and from XML text with DataContractSerializer, optionally using extra known
 * types and a serialization surrogate provider. Both directions use shared static reader and
 * writer settings. The overloads that take a single known type check it for null and then forward
 * to the general methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    public static class StringTextSerializer
    {
        /// <summary>
        /// The writer produces indented XML with no XML declaration and no repeated namespace
        /// declarations. Closing the writer also ends the document and closes the underlying
        /// StringWriter.
        /// </summary>
        private static readonly XmlWriterSettings XmlWriterSettings = new XmlWriterSettings
        {
            OmitXmlDeclaration = true,
            NamespaceHandling = NamespaceHandling.OmitDuplicates,
            Indent = true,
            WriteEndDocumentOnClose = true,
            CloseOutput = true
        };

        /// <summary>
        /// With CloseInput set, disposing the XmlReader also closes the StringReader.
        /// </summary>
        private static readonly XmlReaderSettings XmlReaderSettings = new XmlReaderSettings
        {
            CloseInput = true
        };

        [NotNull, Pure]
        public static T FromXmlString<T>(
            string         xmlText,
            IEnumerable<Type>?               knownTypes = default,
            ISerializationSurrogateProvider? surrogateProvider = default)
        {
            if (xmlText == null)
            {
                throw new ArgumentNullException(nameof(xmlText));
            }

            using var stringReader = new StringReader(xmlText);
            using var xmlReader = XmlReader.Create(stringReader, XmlReaderSettings);
            var serializer = new DataContractSerializer(typeof(T), knownTypes);
            if (surrogateProvider != null)
            {
                serializer.SetSerializationSurrogateProvider(surrogateProvider);
            }
            // The result is cast to T, so XML whose root object is of another type throws
            // InvalidCastException.
            return (T) serializer.ReadObject(xmlReader);
        }

        [NotNull, Pure]
        public static T FromXmlString<T>(string xmlText, Type knownType)
        {
            if (knownType == default)
            {
                throw new ArgumentNullException(nameof(knownType));
            }

            // Wraps the single type in an array and passes no surrogate provider.
            return FromXmlString<T>(xmlText, new[] { knownType }, default);
        }

        [Pure]
        public static string ToXmlString<T>(
            [NotNull] T      obj,
            IEnumerable<Type>?               knownTypes = default,
            ISerializationSurrogateProvider? surrogateProvider = default)
        {
            if (obj is null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            using var str = new StringWriter();
            // This inner using block must end before str.ToString() runs. Disposing the XmlWriter
            // flushes the buffered XML and writes the closing tags; without that, the returned
            // string could be incomplete.
            using (var xmlWriter = XmlWriter.Create(str, XmlWriterSettings))
            {
                var serializer = new DataContractSerializer(typeof(T), knownTypes);
                if (surrogateProvider != null)
                {
                    serializer.SetSerializationSurrogateProvider(surrogateProvider);
                }
                serializer.WriteObject(xmlWriter, obj);
            }

            return str.ToString();
        }

        [Pure]
        public static string ToXmlString<T>([NotNull] T obj, Type knownType)
        {
            if (knownType == default)
            {
                throw new ArgumentNullException(nameof(knownType));
            }

            return ToXmlString(obj, new[] { knownType }, default);
        }
    }
}

/*
 * Writes a method to a folder as an XML file named "<Id>.<extension>". Each concrete exporter
 * pairs one method kind, realtime or offline and 2D or 3D, with its surrogate provider and the
 * matching extension from IAppFilePaths. The non-generic base lets callers hold any exporter and
 * call Save with a plain Method, which the generic base casts to its own method type before
 * serializing.
 */
using System.IO;
using GalriNor.Types.Utilities;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Persistence.Methods;
using System.Runtime.Serialization;

namespace Privenex.Domain.Persistence.Utility
{
    internal class RealtimeMethod2dFileExporter : MethodFileExporterBase<RealtimeMethod>
    {
        public RealtimeMethod2dFileExporter(IAppFilePaths appFilePaths)
            : base(new RealtimeMethod2dSurrogateProvider(), appFilePaths.Method2dFileExtension)
        { }
    }

    internal class RealtimeMethod3dFileExporter : MethodFileExporterBase<RealtimeMethod>
    {
        public RealtimeMethod3dFileExporter(IAppFilePaths appFilePaths)
            : base(new RealtimeMethod3dSurrogateProvider(), appFilePaths.Method3dFileExtension)
        { }
    }

    internal class OfflineMethod2dFileExporter : MethodFileExporterBase<OfflineMethod>
    {
        public OfflineMethod2dFileExporter(IAppFilePaths appFilePaths)
            : base(new OfflineMethod2dSurrogateProvider(null), appFilePaths.OfflineMethod2dFileExtension)
        { }
    }

    internal class OfflineMethod3dFileExporter : MethodFileExporterBase<OfflineMethod>
    {
        public OfflineMethod3dFileExporter(IAppFilePaths appFilePaths)
            : base(new OfflineMethod3dSurrogateProvider(null), appFilePaths.OfflineMethod3dFileExtension)
        { }
    }

    internal abstract class MethodFileExporterBase
    {
        public abstract void Save(Method method, string folderPath);
    }

    internal abstract class MethodFileExporterBase<T> : MethodFileExporterBase where T : Method
    {
        private readonly ISerializationSurrogateProvider _surrogateProvider;
        private readonly string _methodFileExtension;

        protected MethodFileExporterBase(ISerializationSurrogateProvider surrogateProvider, string methodFileExtension)
        {
            _surrogateProvider = surrogateProvider;
            _methodFileExtension = methodFileExtension;
        }

        /// <summary>
        /// The cast throws InvalidCastException when the method is not of the exporter's type, e.g.
        /// an OfflineMethod passed to a realtime exporter.
        /// </summary>
        public override void Save(Method method, string folderPath) => SaveImpl((T)method, folderPath);

        private void SaveImpl(T method, string folderPath)
        {
            // Serialization completes before the file is opened, so a serializer exception leaves
            // no new file behind.
            var settingsStr = StringTextSerializer.ToXmlString(method, null, _surrogateProvider);

            // A StreamWriter opened on a path overwrites any existing file of that name; the using
            // block flushes and closes it.
            using (var writer = new StreamWriter(Path.Combine(folderPath, method.Id + "." + _methodFileExtension)))
            {
                writer.Write(settingsStr);
            }
        }
    }
}

/*
 * Stores custom value scripts as XML files with the "script" extension in Scripts/CustomValues
 * under the data folder, using the default XML serializer. Load sets each script's Id to the name
 * it was loaded under. Import reads an external XML script, sets its Id from the source file name,
 * and saves it through the base Save.
 */
using Privenex.Domain.Persistence.Repositories;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    using System.IO;
    using Privenex.Domain.Repositories;
    using Common;
    using GalriNor.Types.Utilities;
    using Scripts;

    internal class CustomValueScriptRepository : XmlFileRepository<CustomValueScriptEntity>, ICustomValueScriptRepository
    {
        private const string Folder = "Scripts";
        private const string CategoryName = "CustomValues";
        private const string FileExtension = "script";

        public CustomValueScriptRepository(IAppFilePaths appFilePaths)
            : base(appFilePaths.DataFolder, Path.Combine(Folder, CategoryName), FileExtension, XmlFileSerializer.Default)
        {
        }

        public override CustomValueScriptEntity Load(string name)
        {
            // Ensures that the released Id is now consistent with all other script types.
            var entity = base.Load(name);
            entity.Id = name;
            return entity;
        }

        public void Import(string filePath)
        {
            using (var tr = new StreamReader(filePath))
            {
                // The whole file is read into a string and deserialized from XML. The Id that is
                // stored inside the file is then replaced on the next line.
                var script = StringTextSerializer.FromXmlString<CustomValueScriptEntity>(tr.ReadToEnd());
                // The Id is the file name without folder or extension: for example,
                // "C:\in\Speed.xml" gives the Id "Speed".
                script.Id = Path.GetFileNameWithoutExtension(filePath);
                Save(script);
            }
        }
    }
}

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    using System.IO;
    using Privenex.Domain.Repositories;
    using Common;
    using Scripts;

    /// <summary>
    /// Generic scripts live in "Scripts/Generic" under the data folder with the "script" extension.
    /// </summary>
    internal class GenericScriptRepository : XmlFileRepository<ScriptEntity>, IGenericScriptRepository
    {
        private const string Folder = "Scripts";
        private const string CategoryName = "Generic";
        private const string FileExtension = "script";

        public GenericScriptRepository(IAppFilePaths appFilePaths)
            : base(appFilePaths.DataFolder, Path.Combine(Folder, CategoryName), FileExtension, XmlFileSerializer.Default)
        {
        }

        /// <summary>The Id is taken from the file name, as for the custom value scripts.</summary>
        public override ScriptEntity Load(string name)
        {
            var entity = base.Load(name);
            entity.Id = name;
            return entity;
        }
    }
}

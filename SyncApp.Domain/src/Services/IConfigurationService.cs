namespace SyncApp.Domain.Services
{
	public interface IConfigurationService
    {
		/// <summary>
		/// Load contents of a file to an object of type <typeparamref name="T"/> using JSON deserializer
		/// </summary>
		public T LoadFromFile<T>(string path)
            where T : class, new();

        /// <summary>
        /// Save contents of <paramref name="config"/> to a file, using JSON serializer
        /// </summary>
        public void SaveToFile<T>(T config, string path);
    }
}

namespace Privenex.Application.Requests.Common.Services
{
    /// <summary>
    /// Interface for the ProbeIdGeneratorService.
    /// </summary>
    public interface IProbeIdGeneratorService
    {
        /// <summary>
        /// Ids are built with the given type prefix.
        /// </summary>
        string CreateId(string typePrefix);
        /// <summary>
        /// Removing an id releases it inside the generator.
        /// </summary>
        void RemoveId(string id);
    }
}

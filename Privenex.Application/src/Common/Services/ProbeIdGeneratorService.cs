using System.Collections.Generic;
using Privenex.Application.Requests.Common.Services;

namespace Privenex.Application.Common.Services
{
    /// <summary>
    /// Hands out ids as prefix plus the lowest free counter, e.g. "P" with "P0" taken gives "P1".
    /// Not synchronized.
    /// </summary>
    internal class ProbeIdGeneratorService : IProbeIdGeneratorServiceInternal
    {
        /// <summary>
        /// Existing IDs to avoid in case of duplicit
        /// </summary>
        private readonly List<string> _existingIds = new List<string>();

        /// <inheritdoc />
        public string CreateId(string typePrefix)
        {
            // attempt to create a free ID
            string id;
            var i = 0;
            do
            {
                // Counting starts at zero each call, so ids freed by RemoveId are handed out
                // again.
                id = typePrefix + i;
                i++;
            } while (_existingIds.Contains(id));

            // spot reserved
            _existingIds.Add(id);

            return id;
        }

        /// <inheritdoc />
        public void RemoveId(string id)
        {
            // Removes only the first match; an unknown id is ignored.
            _existingIds.Remove(id);
        }

        /// <inheritdoc />
        public void SetExistingIds(IEnumerable<string> existingIds)
        {
            // Replaces, not merges, the reserved set.
            _existingIds.Clear();
            _existingIds.AddRange(existingIds);
        }
    }
}

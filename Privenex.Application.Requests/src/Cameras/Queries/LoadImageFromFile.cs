/*
 * MediatR query that carries a file path and is answered with an ImageB.
 */
using System;
using GalriNor.Types.Grid;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries
{
    public class LoadImageFromFile : IRequest<ImageB>
    {
        #region Constructor

        public LoadImageFromFile(string fullFilePath)
        {
            // Null and empty both throw ArgumentException, not ArgumentNullException; a
            // whitespace-only path such as " " passes and is stored.
            if (string.IsNullOrEmpty(fullFilePath))
            {
                throw new ArgumentException("Value cannot be empty.", nameof(fullFilePath));
            }

            FullFilePath = fullFilePath;
        }

        #endregion Constructor

        #region Methods

        public string FullFilePath { get; }

        #endregion Methods
    }
}

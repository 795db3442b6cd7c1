/*
 * Pairs an icon path with an area mesh type DTO and derives a display name from that DTO, all
 * fixed at construction.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Methods.Dtos;
using Utils.Common.Extensions;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    /// <summary>
    /// Vůj reprezentující komponentu DicAreaMeshType
    /// </summary>
    public class DicAreaMeshTypeVm
    { 
        /// <summary>
        /// Both properties are get-only, so the values set here cannot change afterwards.
        /// </summary>
        public DicAreaMeshTypeVm(string iconPath, DicAreaMeshTypeDto areaMeshType)
        {
            IconPath = iconPath;
            AreaMeshType = areaMeshType;
        }
        public string IconPath { get;  }
        public DicAreaMeshTypeDto AreaMeshType { get; }
        /// <summary>
        /// Recomputed on every read from the DTO's description.
        /// </summary>
        public string DisplayName => AreaMeshType.GetDescription();
    }
}

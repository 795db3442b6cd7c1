/*
 * Builds WPF materials from a fixed list of images, one per index, on first request, and caches
 * them in an array of the same length. With no image list, both getters return null. Materials are
 * frozen before they are stored, so the same instance can be handed out repeatedly and shared.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Wpf;

namespace HelixHelper.Tools
{
    public class TextureMaterialCache
    {
        private readonly IReadOnlyList<ImageB>? _images;
        private readonly Material[]? _cachedMaterials;

        public TextureMaterialCache(IReadOnlyList<ImageB>? images)
        {
            _images = images;
            // The cache array is created only alongside a non-null image list, and it has the same
            // length, so an index valid for one is valid for the other.
            if (images != null) _cachedMaterials = new Material[images.Count];
        }

        public Size2I? GetImageSize(int index)
        {
            if(_images == null) return null;
            if (index < 0 || index >= _images.Count) throw new ArgumentOutOfRangeException(nameof(index));
            return _images[index].Size;
        }
        
        public Material? GetMaterial(int index)
        {
            if (_images == null || _cachedMaterials == null) return null;
            if (index < 0 || index >= _images.Count) throw new ArgumentOutOfRangeException(nameof(index));
            // A null slot means the material has not been built yet.
            if (_cachedMaterials[index] != null) return _cachedMaterials[index];
            
            var imageBrush = new ImageBrush(_images[index].ToBitmapSource());
            // Freezing makes the brush and material immutable, which lets WPF share them and use
            // them across threads.
            imageBrush.Freeze();
            var material = new DiffuseMaterial(imageBrush);
            material.Freeze();
            _cachedMaterials[index] = material;
            return _cachedMaterials[index];
        }
    }
}

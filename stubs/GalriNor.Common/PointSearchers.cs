// Stand-in for GalriNor.Common, which no registry here serves: searches a set of located items by position (a plain list; no k-d tree is built).
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;

namespace GalriNor.Common.PointSearchers
{
    /// <summary>An item with an image position.</summary>
    public interface ILocated
    {
        Point2D Location { get; }
    }

    public interface IDynamicGridSearcher<T>
    {
        /// <summary>Keeps, for each coverage centre, only the item nearest to it.</summary>
        void Prune(ICoverageResult coverage);

        List<T> GetAll();
    }

    public class KdTreeDynamicGridSearcher<T> : IDynamicGridSearcher<T> where T : ILocated
    {
        private List<T> _items;

        public KdTreeDynamicGridSearcher(IEnumerable<T> items) { _items = items.ToList(); }

        public void Prune(ICoverageResult coverage)
        {
            var kept = new List<T>();
            foreach (var c in coverage.GetCenters())
            {
                var inside = _items.Where(i => coverage.IsInside(c, i.Location)).ToList();
                if (inside.Count == 0) continue;
                var nearest = inside.OrderBy(i => i.Location.DistanceTo(c)).First();
                if (!kept.Contains(nearest)) kept.Add(nearest);
            }
            _items = kept;
        }

        public List<T> GetAll() => _items.ToList();
    }
}

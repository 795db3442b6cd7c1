// Stand-in for WpfCanvas, which no registry here serves: lines and nets of image points that the probe markers are made of.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using GalriNor.Types.Calibration;

namespace WpfCanvas.Common.DataTypes.Geometry
{
    /// <summary>A line between two image points, either of which may be unknown.</summary>
    public readonly struct CameraLine
    {
        public CameraLine(CameraPointPx? startPoint, CameraPointPx? endPoint, Color? color = null)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            Color = color;
        }

        public CameraPointPx? StartPoint { get; }
        public CameraPointPx? EndPoint { get; }
        public Color? Color { get; }
    }

    public interface INetCameraPx
    {
        IReadOnlyList<CameraPointPx?> Nodes { get; }
        IReadOnlyList<(int Node1Index, int Node2Index)> EdgeNodeIndices { get; }
        void SetPosition(int nodeIndex, CameraPointPx? position);
    }

    /// <summary>
    /// Nodes joined by edges; a net keeps at least two nodes and one edge, and every node stays on
    /// an edge.
    /// </summary>
    public class NetCameraPx : INetCameraPx
    {
        /// <summary>Length in pixels of the first edge of a new net.</summary>
        public const double InitialEdgeLength = 50;

        private readonly List<CameraPointPx?> _nodes = new List<CameraPointPx?>();
        private readonly List<(int Node1Index, int Node2Index)> _edges = new List<(int, int)>();

        public IReadOnlyList<CameraPointPx?> Nodes => _nodes;
        public IReadOnlyList<(int Node1Index, int Node2Index)> EdgeNodeIndices => _edges;

        public void SetPosition(int nodeIndex, CameraPointPx? position) => _nodes[nodeIndex] = position;

        /// <summary>Starts a net of one horizontal edge beginning at the position.</summary>
        public void InitializeAtPosition(CameraPointPx position)
        {
            _nodes.Clear();
            _edges.Clear();
            _nodes.Add(position);
            _nodes.Add(new CameraPointPx(position.CameraIndex, new GalriNor.Types.Geometry.Point2D(position.PointPx.X + InitialEdgeLength, position.PointPx.Y)));
            _edges.Add((0, 1));
        }

        public void LoadFrom(IEnumerable<CameraPointPx?> nodes, int nodeCount, IEnumerable<(int Node1Index, int Node2Index)> edges, int edgeCount)
        {
            _nodes.Clear();
            _nodes.AddRange(nodes.Take(nodeCount));
            _edges.Clear();
            _edges.AddRange(edges.Take(edgeCount));
        }

        /// <summary>Adds the node with an edge to the nearest placed node.</summary>
        public void AddNewNodeToClosestNode(CameraPointPx newNode)
        {
            var closest = -1;
            var closestDistance = double.MaxValue;
            for (var i = 0; i < _nodes.Count; i++)
            {
                if (_nodes[i] is not { } node || node.CameraIndex != newNode.CameraIndex) continue;
                var distance = Distance(node, newNode);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = i;
                }
            }

            if (closest < 0) throw new InvalidOperationException("The net has no node on this camera image.");
            _nodes.Add(newNode);
            _edges.Add((closest, _nodes.Count - 1));
        }

        /// <summary>Splits the edge in two at the new node.</summary>
        public void AddNewNodeOnEdge(CameraPointPx newNode, int edgeIndex)
        {
            var (a, b) = _edges[edgeIndex];
            _nodes.Add(newNode);
            var n = _nodes.Count - 1;
            _edges[edgeIndex] = (a, n);
            _edges.Add((n, b));
        }

        /// <summary>Joins the node into the other one: its edges move there and the node goes.</summary>
        public void MergeNodes(int nodeIndex, int otherNodeIndex)
        {
            if (nodeIndex == otherNodeIndex) return;
            for (var i = 0; i < _edges.Count; i++)
            {
                var (a, b) = _edges[i];
                _edges[i] = (a == nodeIndex ? otherNodeIndex : a, b == nodeIndex ? otherNodeIndex : b);
            }

            var kept = _edges.Where(e => e.Node1Index != e.Node2Index)
                .Select(e => (Math.Min(e.Node1Index, e.Node2Index), Math.Max(e.Node1Index, e.Node2Index)))
                .Distinct().ToList();
            _edges.Clear();
            _edges.AddRange(kept);
            RemoveNodeAt(nodeIndex);
        }

        /// <summary>Removes the node and its edges, unless the net would fall below two nodes or lose its last edge.</summary>
        public bool RemoveNodeIfAble(int nodeIndex)
        {
            if (_nodes.Count <= 2) return false;
            var remaining = _edges.Where(e => e.Node1Index != nodeIndex && e.Node2Index != nodeIndex).ToList();
            if (remaining.Count == 0) return false;
            _edges.Clear();
            _edges.AddRange(remaining);
            RemoveNodeAt(nodeIndex);
            return true;
        }

        /// <summary>
        /// Removes the edge, unless it is the last one; a node left on no edge is removed too and
        /// its index handed out.
        /// </summary>
        public bool RemoveEdgeIfAble(int edgeIndex, out int? removedNodeIndex)
        {
            removedNodeIndex = null;
            if (_edges.Count <= 1) return false;
            var (a, b) = _edges[edgeIndex];
            var aLeft = _edges.Count(e => e.Node1Index == a || e.Node2Index == a) == 1;
            var bLeft = _edges.Count(e => e.Node1Index == b || e.Node2Index == b) == 1;
            // An edge whose both ends hang on it alone would leave two nodes apart from the net.
            if (aLeft && bLeft) return false;
            _edges.RemoveAt(edgeIndex);
            if (aLeft || bLeft)
            {
                removedNodeIndex = aLeft ? a : b;
                RemoveNodeAt(removedNodeIndex.Value);
            }

            return true;
        }

        private void RemoveNodeAt(int nodeIndex)
        {
            _nodes.RemoveAt(nodeIndex);
            for (var i = 0; i < _edges.Count; i++)
            {
                var (a, b) = _edges[i];
                _edges[i] = (a > nodeIndex ? a - 1 : a, b > nodeIndex ? b - 1 : b);
            }
        }

        public static double Distance(CameraPointPx p, CameraPointPx q) => p.PointPx.DistanceTo(q.PointPx);
    }
}

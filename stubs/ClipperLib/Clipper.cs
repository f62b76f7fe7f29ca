// Replacement for the Clipper 6 members that StarTaker's PhysicsSystem calls (Clipper 6 is not served by NuGet here):
// the polygon union itself is handed on to NuGet's Clipper2.
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace ClipperLib
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }
    }

    public enum PolyType
    {
        ptSubject
    }

    public enum ClipType
    {
        ctUnion
    }

    public class Clipper
    {
        private readonly Paths64 m_subjects = new Paths64();

        public bool AddPaths(List<List<IntPoint>> paths, PolyType polyType, bool closed)
        {
            m_subjects.AddRange(paths.Select(path => new Path64(path.Select(point => new Point64(point.X, point.Y)))));
            return true;
        }

        /// <summary>The union of the subject paths, filled by the non-zero rule: its outer paths, each with its holes as children.</summary>
        public bool Execute(ClipType clipType, PolyTree polytree)
        {
            polytree.Clear();
            var union = new PolyTree64();
            var clipper = new Clipper64();
            clipper.AddSubject(m_subjects);
            clipper.Execute(Clipper2Lib.ClipType.Union, FillRule.NonZero, union);
            polytree.Add(union);
            return true;
        }

        public void Clear()
        {
            m_subjects.Clear();
        }
    }

    public class PolyNode
    {
        private PolyNode m_parent;
        private int m_index;

        public List<IntPoint> Contour { get; } = new List<IntPoint>();
        public List<PolyNode> Childs { get; } = new List<PolyNode>();
        public int ChildCount
        {
            get { return Childs.Count; }
        }

        public bool IsHole { get; private set; }

        /// <summary>The next node depth first: the first child, else the next sibling of this node or of its nearest parent that has one.</summary>
        public PolyNode GetNext()
        {
            if (ChildCount > 0)
            {
                return Childs[0];
            }

            for (var node = this; node.m_parent != null; node = node.m_parent)
            {
                if (node.m_index + 1 < node.m_parent.ChildCount)
                {
                    return node.m_parent.Childs[node.m_index + 1];
                }
            }

            return null;
        }

        /// <summary>Adds Clipper2's children of the path, and theirs, below this node.</summary>
        internal void Add(PolyPath64 path)
        {
            foreach (PolyPath64 child in path)
            {
                var node = new PolyNode { m_parent = this, m_index = ChildCount, IsHole = child.IsHole };
                node.Contour.AddRange(child.Polygon.Select(point => new IntPoint(point.X, point.Y)));
                Childs.Add(node);
                node.Add(child);
            }
        }
    }

    public class PolyTree : PolyNode
    {
        public PolyNode GetFirst()
        {
            return GetNext();
        }

        public void Clear()
        {
            Childs.Clear();
        }
    }
}

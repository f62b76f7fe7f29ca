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

        /// <summary>The union of the subject paths, filled by the non-zero rule.</summary>
        public bool Execute(ClipType clipType, List<List<IntPoint>> solution)
        {
            solution.Clear();
            var union = Clipper2Lib.Clipper.Union(m_subjects, FillRule.NonZero);
            solution.AddRange(union.Select(path => path.Select(point => new IntPoint(point.X, point.Y)).ToList()));
            return true;
        }

        public void Clear()
        {
            m_subjects.Clear();
        }
    }
}

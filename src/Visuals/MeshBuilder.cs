using System.Collections.Generic;
using UnityEngine;

namespace ArcadeDrawers.Visuals
{
    /// <summary>
    /// Collects flat-shaded solids (boxes, rings, beams) as vertices, normals and triangles
    /// and turns them into one mesh. Every face has its own vertices so the normals stay hard.
    /// </summary>
    internal sealed class MeshBuilder
    {
        private readonly List<Vector3> _vertices = new List<Vector3>();
        private readonly List<Vector3> _normals = new List<Vector3>();
        private readonly List<int> _triangles = new List<int>();

        internal bool IsEmpty => _triangles.Count == 0;

        /// <summary>An axis-aligned box.</summary>
        internal void Box(Vector3 center, Vector3 size)
        {
            Box(center, Vector3.right, Vector3.up, Vector3.forward, size);
        }

        /// <summary>
        /// A box along the given axes: size.x along right, size.y along up, size.z along forward.
        /// </summary>
        internal void Box(Vector3 center, Vector3 right, Vector3 up, Vector3 forward, Vector3 size)
        {
            Vector3 x = right * (size.x / 2f);
            Vector3 y = up * (size.y / 2f);
            Vector3 z = forward * (size.z / 2f);

            Quad(center + z, x, y, forward);
            Quad(center - z, y, x, forward * -1f);
            Quad(center + x, y, z, right);
            Quad(center - x, z, y, right * -1f);
            Quad(center + y, z, x, up);
            Quad(center - y, x, z, up * -1f);
        }

        /// <summary>
        /// A flat ring facing forward (a handle pull): inner and outer diameter, and its depth
        /// along z.
        /// </summary>
        internal void Ring(Vector3 center, float ringDia, float outerDia, float length, int sides)
        {
            float inner = ringDia / 2f;
            float outer = outerDia / 2f;
            Vector3 front = Vector3.forward * (length / 2f);

            for (int i = 0; i < sides; i++)
            {
                Vector3 a = Direction(i, sides);
                Vector3 b = Direction(i + 1, sides);

                // Front and back faces of the segment.
                Face(center + front + a * inner, center + front + a * outer,
                     center + front + b * outer, center + front + b * inner, Vector3.forward);
                Face(center - front + b * inner, center - front + b * outer,
                     center - front + a * outer, center - front + a * inner, Vector3.forward * -1f);

                // Outer and inner walls.
                Vector3 mid = (a + b).normalized;
                Face(center + front + a * outer, center - front + a * outer,
                     center - front + b * outer, center + front + b * outer, mid);
                Face(center + front + b * inner, center - front + b * inner,
                     center - front + a * inner, center + front + a * inner, mid * -1f);
            }
        }

        /// <summary>
        /// A flat bar from one point to another: width across, thickness along `up` (made
        /// square to the bar).
        /// </summary>
        internal void Beam(Vector3 from, Vector3 to, float width, float thickness, Vector3 up)
        {
            Vector3 span = to - from;
            float length = span.magnitude;
            if (length <= 0f)
            {
                return;
            }

            Vector3 forward = span * (1f / length);
            Vector3 right = Vector3.Cross(up, forward);
            if (right.sqrMagnitude < 1e-8f)
            {
                // The bar runs along `up`; any side axis will do.
                right = Vector3.Cross(Vector3.forward, forward);
                if (right.sqrMagnitude < 1e-8f)
                {
                    right = Vector3.right;
                }
            }
            right = right.normalized;
            Vector3 side = Vector3.Cross(forward, right);

            Box((from + to) * 0.5f, right, side, forward, new Vector3(width, thickness, length));
        }

        internal Mesh Build(string name)
        {
            var mesh = new Mesh { name = name };
            mesh.vertices = _vertices.ToArray();
            mesh.normals = _normals.ToArray();
            mesh.triangles = _triangles.ToArray();
            mesh.RecalculateBounds();
            return mesh;
        }

        private static Vector3 Direction(int step, int sides)
        {
            float angle = step * 360f / sides * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
        }

        // A rectangle around `center` spanned by the half axes a and b, with cross(a, b) along
        // the normal.
        private void Quad(Vector3 center, Vector3 a, Vector3 b, Vector3 normal)
        {
            Face(center - a - b, center + a - b, center + a + b, center - a + b, normal);
        }

        // Four corners in clockwise order seen from the side the normal points to, as the
        // engine draws front faces.
        private void Face(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 normal)
        {
            int start = _vertices.Count;
            _vertices.Add(v0);
            _vertices.Add(v1);
            _vertices.Add(v2);
            _vertices.Add(v3);
            for (int i = 0; i < 4; i++)
            {
                _normals.Add(normal);
            }
            _triangles.Add(start);
            _triangles.Add(start + 1);
            _triangles.Add(start + 2);
            _triangles.Add(start);
            _triangles.Add(start + 2);
            _triangles.Add(start + 3);
        }
    }
}

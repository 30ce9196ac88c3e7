// Stand-in for Unity's Mesh and MeshFilter, written for this project: the mesh keeps its vertices,
// triangles, uv and normals, and its bounds follow the vertices (a BoxCollider added beside a
// MeshFilter takes its box from them).
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        int[] triangleArray = new int[0];
        Vector2[] uvArray = new Vector2[0];
        Vector3[] normalArray = new Vector3[0];

        public Bounds bounds { get; private set; }
        internal int vertexCount { get { return vertexArray.Length; } }

        // The arrays are copies both ways, as Unity's.
        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set
            {
                vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            set
            {
                int[] t = value ?? new int[0];
                if (t.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                foreach (int i in t)
                    if (i < 0 || i >= vertexArray.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                triangleArray = (int[])t.Clone();
                RecalculateBounds();
            }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvArray.Clone(); }
            set { uvArray = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])normalArray.Clone(); }
            set { normalArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 lo = vertexArray[0], hi = vertexArray[0];
            foreach (Vector3 v in vertexArray)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        // Each vertex gets the normalized sum of the normals of the triangles that use it (weighted by
        // area); a triangle's normal is (b - a) x (c - a), towards the side its corners turn clockwise.
        public void RecalculateNormals()
        {
            Vector3[] sum = new Vector3[vertexArray.Length];
            for (int i = 0; i + 2 < triangleArray.Length; i += 3)
            {
                int a = triangleArray[i], b = triangleArray[i + 1], c = triangleArray[i + 2];
                Vector3 n = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
                sum[a] += n;
                sum[b] += n;
                sum[c] += n;
            }
            for (int i = 0; i < sum.Length; i++)
                sum[i] = sum[i].normalized;
            normalArray = sum;
        }
    }

    public sealed class MeshFilter : Component
    {
        internal Mesh meshValue;

        /// <summary>The object's mesh; an empty one is made on first use when there is none, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (meshValue == null)
                    meshValue = new Mesh();
                return meshValue;
            }
            set { meshValue = value; }
        }
    }
}

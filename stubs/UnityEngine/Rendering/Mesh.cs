// Stand-in for the engine's meshes: a data container for vertices, triangles per sub-mesh and
// the other vertex channels, with real bounds and normals; arrays go in and out as copies.
namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public float weight0 { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        Color[] m_Colors = new Color[0];
        BoneWeight[] m_BoneWeights = new BoneWeight[0];
        Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        int[][] m_SubMeshes = { new int[0] };
        Bounds m_Bounds;

        public Mesh()
        {
        }

        static T[] Copy<T>(T[] lArray)
        {
            return lArray == null ? new T[0] : (T[])lArray.Clone();
        }

        public Vector3[] vertices
        {
            get { return Copy(m_Vertices); }
            set { m_Vertices = Copy(value); }
        }

        public Vector3[] normals
        {
            get { return Copy(m_Normals); }
            set { m_Normals = Copy(value); }
        }

        public Vector2[] uv
        {
            get { return Copy(m_UV); }
            set { m_UV = Copy(value); }
        }

        public Color[] colors
        {
            get { return Copy(m_Colors); }
            set { m_Colors = Copy(value); }
        }

        public BoneWeight[] boneWeights
        {
            get { return Copy(m_BoneWeights); }
            set { m_BoneWeights = Copy(value); }
        }

        public Matrix4x4[] bindposes
        {
            get { return Copy(m_Bindposes); }
            set { m_Bindposes = Copy(value); }
        }

        public int vertexCount
        {
            get { return m_Vertices.Length; }
        }

        /// <summary>
        /// The count is read-only here, unlike Unity, where setting it resizes the sub-mesh list.
        /// So SetTriangles can only fill sub-meshes that already exist, and after the triangles
        /// setter or Clear there is just one.
        /// </summary>
        public int subMeshCount
        {
            get { return m_SubMeshes.Length; }
        }

        /// <summary>All sub-meshes' triangles; setting it makes one sub-mesh and recalculates the bounds.</summary>
        public int[] triangles
        {
            get
            {
                System.Collections.Generic.List<int> lAll = new System.Collections.Generic.List<int>();
                foreach (int[] lSubMesh in m_SubMeshes)
                {
                    lAll.AddRange(lSubMesh);
                }
                return lAll.ToArray();
            }
            set
            {
                // No index is checked against the vertex count. Unity rejects a triangle array
                // that refers past the last vertex and logs an error.
                m_SubMeshes = new[] { Copy(value) };
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Length)
            {
                Debug.LogError("Failed getting triangles. Submesh index is out of bounds.");
                return new int[0];
            }
            return Copy(m_SubMeshes[submesh]);
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Length)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            int[][] lSubMeshes = (int[][])m_SubMeshes.Clone();
            lSubMeshes[submesh] = Copy(triangles);
            m_SubMeshes = lSubMeshes;
            RecalculateBounds();
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_UV = new Vector2[0];
            m_Colors = new Color[0];
            m_BoneWeights = new BoneWeight[0];
            m_SubMeshes = new[] { new int[0] };
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Bounds lBounds = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 lVertex in m_Vertices)
            {
                lBounds.Encapsulate(lVertex);
            }
            m_Bounds = lBounds;
        }

        /// <summary>Each vertex gets the normalised sum of its triangles' area-weighted face normals.</summary>
        public void RecalculateNormals()
        {
            Vector3[] lNormals = new Vector3[m_Vertices.Length];
            foreach (int[] lSubMesh in m_SubMeshes)
            {
                for (int i = 0; i + 2 < lSubMesh.Length; i += 3)
                {
                    int a = lSubMesh[i], b = lSubMesh[i + 1], c = lSubMesh[i + 2];
                    if (a >= lNormals.Length || b >= lNormals.Length || c >= lNormals.Length)
                    {
                        continue;
                    }
                    Vector3 lFace = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    lNormals[a] += lFace;
                    lNormals[b] += lFace;
                    lNormals[c] += lFace;
                }
            }
            for (int i = 0; i < lNormals.Length; i++)
            {
                lNormals[i] = lNormals[i].normalized;
            }
            m_Normals = lNormals;
        }

        /// <summary>
        /// The body is empty, so vertex and index order never change. In Unity, Optimize may
        /// reorder them.
        /// </summary>
        public void Optimize()
        {
        }

        /// <summary>Takes every channel of another mesh (SkinnedMeshRenderer.BakeMesh).</summary>
        internal void CopyFrom(Mesh lSource)
        {
            m_Vertices = lSource.m_Vertices;
            m_Normals = lSource.m_Normals;
            m_UV = lSource.m_UV;
            m_Colors = lSource.m_Colors;
            m_SubMeshes = lSource.m_SubMeshes;
            m_Bounds = lSource.m_Bounds;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}

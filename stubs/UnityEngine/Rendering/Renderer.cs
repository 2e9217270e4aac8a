// Stand-in for the engine's renderers: they hold materials (saved as m_Materials; reading
// `material` makes this renderer its own copy, as the engine does), report world bounds from
// their mesh, and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField]
        Material[] m_Materials = new Material[0];
        List<Material> m_Instances = new List<Material>();

        public bool enabled { get; set; } = true;

        public bool receiveShadows { get; set; } = true;

        /// <summary>Drawn by some camera: here, whenever it is switched on in an active object.</summary>
        public bool isVisible
        {
            get { return enabled && gameObject.activeInHierarchy; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] lMaterials = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                lMaterials[0] = value;
                m_Materials = lMaterials;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                {
                    return null;
                }
                MakeInstance(0);
                return m_Materials[0];
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    MakeInstance(i);
                }
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        void MakeInstance(int lIndex)
        {
            Material lShared = m_Materials[lIndex];
            if (IsNull(lShared) || m_Instances.Contains(lShared))
            {
                return;
            }
            Material lInstance = new Material(lShared);
            lInstance.name = lShared.name + " (Instance)";
            m_Instances.Add(lInstance);
            Material[] lMaterials = (Material[])m_Materials.Clone();
            lMaterials[lIndex] = lInstance;
            m_Materials = lMaterials;
        }

        /// <summary>The mesh whose bounds this renderer shows.</summary>
        internal virtual Mesh BoundsMesh
        {
            get { return null; }
        }

        /// <summary>The world-space box around the mesh's bounds as placed by the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh lMesh = BoundsMesh;
                if (IsNull(lMesh))
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds lLocal = lMesh.bounds;
                Matrix4x4 lMatrix = transform.localToWorldMatrix;
                Bounds lWorld = new Bounds(lMatrix.MultiplyPoint(lLocal.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 lCorner = lLocal.center + Vector3.Scale(lLocal.extents, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                    lWorld.Encapsulate(lMatrix.MultiplyPoint(lCorner));
                }
                return lWorld;
            }
        }

        internal override void AfterClone()
        {
            m_Instances = new List<Material>();
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Mesh BoundsMesh
        {
            get
            {
                MeshFilter lFilter = GetComponent<MeshFilter>();
                return lFilter != null ? lFilter.sharedMesh : null;
            }
        }
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public Transform[] bones { get; set; } = new Transform[0];

        public Transform rootBone { get; set; }

        public bool updateWhenOffscreen { get; set; }

        /// <summary>
        /// Bounds here come from the unskinned shared mesh placed by this object's own transform,
        /// and bones, rootBone and updateWhenOffscreen are only stored. In Unity, a skinned
        /// renderer's bounds depend on its root bone and, with updateWhenOffscreen, on the skinned
        /// pose.
        /// </summary>
        internal override Mesh BoundsMesh
        {
            get { return sharedMesh; }
        }

        /// <summary>The mesh as it stands: no skinning is done, so the shared mesh's data.</summary>
        public void BakeMesh(Mesh mesh)
        {
            if (!IsNull(sharedMesh))
            {
                mesh.CopyFrom(sharedMesh);
            }
        }
    }

    /// <summary>
    /// This stub holds no sprite and gives no mesh, so a SpriteRenderer's bounds are always a
    /// zero-size box at the transform's position, whereas Unity sizes them from the sprite.
    /// </summary>
    public sealed class SpriteRenderer : Renderer
    {
    }
}

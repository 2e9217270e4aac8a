// Stand-in for the engine's cameras and scene-wide render settings: they keep what is set on them
// and report the projection those settings give; nothing is rendered.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3,
    }

    public sealed class Camera : Behaviour
    {
        float m_Aspect = -1f;
        bool m_CustomProjection;
        Matrix4x4 m_ProjectionMatrix;

        /// <summary>The first enabled camera tagged "MainCamera" in an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (Object lObject in Host.Engine.ActiveObjects(typeof(Camera)))
                {
                    Camera lCamera = (Camera)lObject;
                    if (lCamera.enabled && lCamera.CompareTag("MainCamera"))
                    {
                        return lCamera;
                    }
                }
                return null;
            }
        }

        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public DepthTextureMode depthTextureMode { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>Width over height of the target (the screen unless a texture is set), unless set.</summary>
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f)
                {
                    return m_Aspect;
                }
                float lWidth = targetTexture != null ? targetTexture.width : Screen.width;
                float lHeight = targetTexture != null ? targetTexture.height : Screen.height;
                return lHeight > 0f ? lWidth / lHeight : 1f;
            }
            set { m_Aspect = value; }
        }

        public Matrix4x4 projectionMatrix
        {
            get { return m_CustomProjection ? m_ProjectionMatrix : Perspective(); }
            set
            {
                m_ProjectionMatrix = value;
                m_CustomProjection = true;
            }
        }

        Matrix4x4 Perspective()
        {
            Matrix4x4 lMatrix = new Matrix4x4();
            float lNear = nearClipPlane, lFar = farClipPlane;
            if (orthographic)
            {
                lMatrix[0, 0] = 1f / (orthographicSize * aspect);
                lMatrix[1, 1] = 1f / orthographicSize;
                lMatrix[2, 2] = -2f / (lFar - lNear);
                lMatrix[2, 3] = -(lFar + lNear) / (lFar - lNear);
                lMatrix[3, 3] = 1f;
                return lMatrix;
            }
            float lCot = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            lMatrix[0, 0] = lCot / aspect;
            lMatrix[1, 1] = lCot;
            lMatrix[2, 2] = -(lFar + lNear) / (lFar - lNear);
            lMatrix[2, 3] = -2f * lFar * lNear / (lFar - lNear);
            lMatrix[3, 2] = -1f;
            return lMatrix;
        }

        public void ResetProjectionMatrix()
        {
            m_CustomProjection = false;
        }

        /// <summary>
        /// The body is empty because this stub keeps no view matrix. In Unity this call makes the
        /// camera's world-to-camera matrix follow its transform again.
        /// </summary>
        public void ResetWorldToCameraMatrix()
        {
        }

        public void Render()
        {
        }
    }

    public sealed class Skybox : Behaviour
    {
        public Material material { get; set; }
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex)
        {
        }
    }
}

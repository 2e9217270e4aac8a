// Stand-in for the engine's materials and shaders: property bags that keep what is set on them
// (per material, and the shaders' global values and keywords); nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_PropertyIDs = new Dictionary<string, int>();
        static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
        static readonly HashSet<string> s_Keywords = new HashSet<string>();

        Shader()
        {
        }

        public static Shader Find(string name)
        {
            Shader lShader;
            // Any name gives a shader here, made on first request and cached under that name.
            // Unity's Shader.Find returns null for a name it does not know.
            if (!s_Shaders.TryGetValue(name, out lShader))
            {
                lShader = new Shader();
                lShader.name = name;
                s_Shaders[name] = lShader;
            }
            return lShader;
        }

        public static int PropertyToID(string name)
        {
            int lID;
            if (!s_PropertyIDs.TryGetValue(name, out lID))
            {
                lID = s_PropertyIDs.Count + 1;
                s_PropertyIDs[name] = lID;
            }
            return lID;
        }

        public static void SetGlobalFloat(string propertyName, float value)
        {
            SetGlobalFloat(PropertyToID(propertyName), value);
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            s_Globals[nameID] = value;
        }

        public static void SetGlobalColor(string propertyName, Color color)
        {
            s_Globals[PropertyToID(propertyName)] = color;
        }

        public static void SetGlobalVector(string propertyName, Vector4 vec)
        {
            s_Globals[PropertyToID(propertyName)] = vec;
        }

        public static void SetGlobalTexture(string propertyName, Texture tex)
        {
            s_Globals[PropertyToID(propertyName)] = tex;
        }

        public static void EnableKeyword(string keyword)
        {
            s_Keywords.Add(keyword);
        }

        public static void DisableKeyword(string keyword)
        {
            s_Keywords.Remove(keyword);
        }

        public static bool IsKeywordEnabled(string keyword)
        {
            return s_Keywords.Contains(keyword);
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
            name = source.name;
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return Get("_MainTex_ST_Offset", Vector2.zero); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return Get("_MainTex_ST_Scale", Vector2.one); }
            set { m_Properties["_MainTex_ST_Scale"] = value; }
        }

        T Get<T>(string lName, T lDefault)
        {
            object lValue;
            return m_Properties.TryGetValue(lName, out lValue) && lValue is T ? (T)lValue : lDefault;
        }

        public void SetColor(string name, Color color)
        {
            m_Properties[name] = color;
        }

        Color GetColor(string name)
        {
            return Get(name, Color.white);
        }

        public void SetTexture(string name, Texture texture)
        {
            m_Properties[name] = texture;
        }

        Texture GetTexture(string name)
        {
            return Get<Texture>(name, null);
        }

        public void SetTextureOffset(string name, Vector2 offset)
        {
            m_Properties[name + "_ST_Offset"] = offset;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Properties = new Dictionary<string, object>(mat.m_Properties);
        }

        internal override void AfterClone()
        {
            m_Properties = new Dictionary<string, object>(m_Properties);
        }
    }
}

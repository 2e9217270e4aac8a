/*
 * Lazily creates one shared TextureResourceManager for the loading screen texture path on the
 * first access to Instance.
 */
using UnityEngine;

public class SplashTextureManager
{
    private static TextureResourceManager m_Instance;

    public static TextureResourceManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new TextureResourceManager("Core/Textures/LoadingScreen");
            }

            return m_Instance;
        }
    }
}

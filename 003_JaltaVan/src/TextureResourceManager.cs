using System;
using UnityEngine;

[Serializable]
public class TextureResourceManager
{
    private string m_TexturePath;
    private Texture m_Texture;
    [SerializeField] UITexture m_ScreenTexture;


    /// <summary>
    /// Initializes a new instance of the <see cref="TextureResourceManager" /> class.
    /// </summary>
    /// <param name="lTexturePath">L texture path.</param>
    public TextureResourceManager(string lTexturePath)
    {
        m_TexturePath = lTexturePath;
        m_Texture = null;
    }

    /// <summary>
    /// Gets the reference count.
    /// </summary>
    /// <value>The reference count.</value>
    public int ReferenceCount
    {
        get;
        private set;
    }

    /// <summary>
    /// Requests the texture. If this is the first request it will load the resource from Resources. Successive calls to this method will
    /// return the same texture.
    /// </summary>
    /// <returns>The texture.</returns>
    public Texture RequestTexture()
    {
        if (ReferenceCount == 0)
        {
            m_Texture = Resources.Load(m_TexturePath) as Texture;
        }

        ReferenceCount++;

        return m_Texture;
    }

    /// <summary>
    /// Returns the texture.
    /// </summary>
    /// <param name="lTexture">L texture.</param>
    public void ReturnTexture(Texture lTexture)
    {
        ReferenceCount--;

        if (ReferenceCount == 0)
        {
            Resources.UnloadAsset(m_Texture);
            m_Texture = null;
        }
    }
}

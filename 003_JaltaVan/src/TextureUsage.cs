/*
 * Serializable list of textures held on a GameObject, with no behaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextureUsage : MonoBehaviour
{
	public List<Texture> textures = new List<Texture> ();
}

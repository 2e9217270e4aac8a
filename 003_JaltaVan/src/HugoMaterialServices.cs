/*
 * Singleton giving access to the TexturePresenter on the same GameObject, fetched once in Awake.
 */
using UnityEngine;

[RequireComponent(typeof (TexturePresenter))]
public class HugoMaterialServices : SingletonMonoBehaviour<HugoMaterialServices>
{
	public TexturePresenter texturePresenter { get; private set;}

	public override void Awake()
	{
		base.Awake(); 
		texturePresenter = GetComponent<TexturePresenter>();
	}
}

/*
 * Stands in for a tunnel entrance: while enabled it takes an entrance model for its tunnel id from
 * the handler of the static GetTunnelEntranceModelFunc event, places that model at its own
 * position and rotation, and hands the model back when disabled.
 */
using UnityEngine;
using System;

public class ThemeTunnelPlaceholder : MonoBehaviour
{
	public static event Func<int, AssetToken> GetTunnelEntranceModelFunc;

	[SerializeField]
	int _tunnelId;

	public int tunnelId {
		get {
			return this._tunnelId;
		}
		private set {
			this._tunnelId = value;
		}
	}

	AssetToken tunnelModel;
	new public Transform Transform;

	void Awake()
	{
		// Unity runs Awake before OnEnable, so the cached Transform is set by the time OnEnable
		// reads it.
		Transform = transform;
	}

	public void OnEnable()
	{
		if(ThemeTunnelPlaceholder.GetTunnelEntranceModelFunc != null)
		{
			tunnelModel = ThemeTunnelPlaceholder.GetTunnelEntranceModelFunc(this.tunnelId);
			tunnelModel.assetTransform.position = Transform.position;
			tunnelModel.assetTransform.rotation = Transform.rotation;
			tunnelModel.assetGameObject.SetActive(true);
		}
	}

	public void OnDisable()
	{
		if(tunnelModel != null)
		{
			tunnelModel.Return();
			tunnelModel = null;
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using EvneDor.GenericConfiguration.Core;
using EvneDor;

public class FuzzNetGlobalConfig<T> : SingletonMonoBehaviour<T> where T : SingletonMonoBehaviour<T>
{
	public event Action OnValuesUpdated
	{
		add { this._OnValuesUpdated += value; }
		remove { this._OnValuesUpdated -= value; }
	}
	event Action _OnValuesUpdated;

	// Maintains our collection of config values given to us by the server.
	private long p_CurrentTimestamp;
	private Dictionary<string, object> _configKeyValues;

	/**
	 * Interface/accessors.
	 */
	public bool IsLoaded
	{
		get { return ConfigKeyValues != null; }
	}

	protected virtual Dictionary<string, object> ConfigKeyValues
	{
		get { return _configKeyValues; }
		set { _configKeyValues = value; }
	}

	private void Start()
	{
		string cachedGenericConfiguration = null;
		// If we have a cached version of the global configuration, let's load that now.
		if( User.Instance.GetSetting( "CachedGenericConfiguration", out cachedGenericConfiguration ) )
		{
			if( !string.IsNullOrEmpty( cachedGenericConfiguration ) )
				this.UnpackJson(cachedGenericConfiguration);
		}
		else
		{
			// Else we load up some resource cache.
			var resourceData = Resources.Load( "PreCache/Default/PreCached_GlobalConfig" ) as TextAsset;
			if( resourceData != null )
			{
				UnpackJson( resourceData.text );
				User.Instance.SetSetting( "CachedGenericConfiguration", resourceData.text );
			}
		}

		this.UpdateGlobalConfig();
	}

	/**
	 * Populates the value for the configKey parameter and returns false if
	 * the key in question couldn't be found.
	 */
	public bool TryGetConfigValue( string lKey, out object lJsonObject )
	{
		return ConfigKeyValues.TryGetValue( lKey, out lJsonObject );
	}

	/**
	 * Online handling.
	 */
	public void UpdateGlobalConfig()
	{
		// Build a request to get generic configuration from the server.
		var configRequest = new GetGenericConfiguration {
			fuzznetRequestCompleteCallback = delegate( FuzzNetRequest request ) {
				
				var get_response = request.fuzznetResponse as GetGenericConfigurationResponse;
				
				// Handle error.
				if( get_response == null || request.fuzznetError is EvneDor.SelnorelNetworkAccessError )
				{
					Debug.LogWarning( "Could not load server data for global config" );
					return;
				}
				
				// Check timestamps and determine the 'viability' of newly picked things.
				var thisTimestamp = (long)get_response.Elements[ "$timestamp" ];
				if( thisTimestamp > p_CurrentTimestamp )
				{
					// We're going to save a serialized json representation.
					var serializedJson = Json.Serialize( get_response.Elements );
					User.Instance.SetSetting( "CachedGenericConfiguration", serializedJson );

					this.p_CurrentTimestamp = thisTimestamp;
					this.ConfigKeyValues = get_response.Elements;
					Debug.Log("[FuzzNetGlobalConfig] Found update to global config.");
					this.OnConfigKeyValuesUpdated();
				}

			},
		};

		((BasicSelnoRelter)GameController.Instance.fuzzNetter).Send( configRequest, new BasicSelnoRelter.Options
		{
			networkErrorAsSelnoRelError = true
		});

	}

	/**
	 * Offline handling.
	 */
	protected virtual void OnConfigKeyValuesUpdated()
	{
		if (this._OnValuesUpdated != null)
			this._OnValuesUpdated();
	}

	/**
	 * Internal.
	 */
	private void UnpackJson( string lJson )
	{
		var dict = (Dictionary<string, object>)Json.Deserialize( lJson );
		var timestamp = (long)dict[ "$timestamp" ];
		if( timestamp > p_CurrentTimestamp )
		{
			this.p_CurrentTimestamp = timestamp;
			this.ConfigKeyValues = dict;
			this.OnConfigKeyValuesUpdated();
		}
	}
}

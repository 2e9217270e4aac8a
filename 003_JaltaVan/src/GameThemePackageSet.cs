/*
 * Holds an array of serialized theme package data and wraps each entry in a GameThemePackage the
 * first time gameThemePackages is read, keeping that array for later reads.
 * GetThemeDataIdentifiers returns one name per package and leaves a slot null where the package is
 * null. The component also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GameThemePackageSet : MonoBehaviour
{
	[SerializeField] private GameThemePackageData[] _gameThemePackageData;
    private GameThemePackage[] _gameThemePackageCache = null;
    private double _gameThemePackageCacheTime;


    /// <summary>
    /// Builds one package per data entry, at the same index.
    /// </summary>
    private GameThemePackage[] CreateGameThemePackageInstances()
    {
        GameThemePackage[] instances = new GameThemePackage[_gameThemePackageData.Length];

        for ( int n = 0; n < _gameThemePackageData.Length; n++ )
        {
            instances[n] = new GameThemePackage( _gameThemePackageData[n] );
        }

        return instances;
    }


    public GameThemePackage[] gameThemePackages
    {
        get
        {
            // Built on first read only, so later changes to _gameThemePackageData are not
            // reflected in the returned array.
            if ( _gameThemePackageCache == null )
            {
                _gameThemePackageCache = CreateGameThemePackageInstances();
            }

            return _gameThemePackageCache;
        }
    }

	public string[] GetThemeDataIdentifiers()
    {
        if ( gameThemePackages == null )
        {
            return null;
        }

        string[] identifiers = new string[gameThemePackages.Length];

        for ( int n = 0; n < gameThemePackages.Length; n++ )
        {
            if ( gameThemePackages[n] != null )
            {
                identifiers[n] = ( gameThemePackages[n].name ); 
            }
        }

        return identifiers;
	}

    void Update()
    {
    }
}

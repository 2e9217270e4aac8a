/*
 * Static helpers for the track system: lane and track width constants, a gizmo flag, and string
 * routines for asset paths. The path routines split directory from file, swap left/right words in
 * file names using kMirrorMap pairs, turn a model prefab path into its collision prefab path, and
 * read or write a ".N." variation digit. The validation routines instantiate prefabs holding
 * IValidatable components, run each check, pair every exception with its object and log a timed
 * summary. The last helpers find ColliderMeta up a collider's hierarchy and place a cloned track
 * view for a collision cutscene.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Collections.Generic;

public class TrackSystemHelper
{
    private static bool _hideTrackGizmos = false;
    public const float kTypicalLaneWidth = 3f;
    public const int kMaxLanes = 5;
    /// <summary>
    /// 15 units: five lanes of 3 each.
    /// </summary>
    public const float kTypicalTrackWidth = kTypicalLaneWidth * kMaxLanes;


    /// <summary>
    /// Outside play mode this always reads false, so gizmos show in the editor whatever was stored;
    /// the setter stores the value in either mode.
    /// </summary>
    public static bool hideTrackGizmos
    {
        get
        {
            if ( Application.isPlaying == true )
            {
                return _hideTrackGizmos;
            }

            return false;
        }
        set { _hideTrackGizmos = value; }
    }


    /// <summary>
    ///     Swap-pairs for mirroring resource paths.
    /// </summary>
    public static string[] kMirrorMap = new[] {
        "Left", "Right",
        "left", "right",
        "LEFT", "RIGHT",
         "L", "R",
    };


    private const string kModelPrefabExtension = ".model.prefab";
    private const string kCollisionPrefabExtension = ".collision.prefab";
    public const int kMaxModelVariations = 10;
    private const string kPrefabExtension = ".prefab";


    /// <summary>
    /// Strips a trailing ".model.prefab" and then a ".N" variation digit before appending
    /// ".collision.prefab". Example: "Props/Rock.2.model.prefab" loses 13 characters to become
    /// "Props/Rock.2", and the digit check drops ".2", giving "Props/Rock.collision.prefab". A null
    /// path returns null.
    /// </summary>
    public static string ConvertModelToCollisionPath( string modelPath )
    {
        if ( modelPath == null )
        {
            return null;
        }

        int modelPathEnd = modelPath.Length;

        if ( modelPath.EndsWith( kModelPrefabExtension ) == true )
        {
            modelPathEnd -= kModelPrefabExtension.Length;
        }
        // Checks the two characters just before the removed extension, or the end of the whole
        // path when it had no ".model.prefab".
        if ( System.Char.IsNumber( modelPath[modelPathEnd - 1] ) == true && modelPath[modelPathEnd - 2] == '.' )
        {
            modelPathEnd -= 2;
        }

        return modelPath.Substring( 0, modelPathEnd ) + kCollisionPrefabExtension;
    }


    public static void DrawHandle( Matrix4x4 mat, bool isSelected, Vector3 offset, string label )
    {
    }


    /// <summary>
    /// The directory keeps its trailing slash so directory + file rebuilds the input:
    /// "Tracks/Left.prefab" gives "Tracks/" and "Left.prefab". With no '/', the directory is empty
    /// and the whole path becomes the file.
    /// </summary>
    public static void SplitFileDirectory( string pPath, out string pDirectory, out string pFile )
    {
        int indexOfFileDelimiter = pPath.LastIndexOf( '/' );

        if ( indexOfFileDelimiter != -1 )
        {
            pDirectory = pPath.Substring( 0, indexOfFileDelimiter + 1 );
            pFile = pPath.Substring( indexOfFileDelimiter + 1 );
        }
        else
        {
            pDirectory = string.Empty;
            pFile = pPath;
        }
    }


    /// <summary>
    /// Checks that the even-index (first-of-pair) patterns never grow in length along kMirrorMap.
    /// With the current map those lengths run 4, 4, 4, 1, so it returns true.
    /// </summary>
    private static bool IsMirrorMapOrdered()
    {
        for ( int n = 2; n < kMirrorMap.Length; n += 2 )
        {
            if ( kMirrorMap[n].Length > kMirrorMap[n - 2].Length )
            {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// Attempts to create an alternate path for an asset. Does not test for existance, only creates path.
    /// </summary>
    public static bool TryMirrorAssetPath( string pOriginalPath, out string pMirroredPath )
    {
        // Null or empty input comes back unchanged with false. Any other input returns true, even
        // when nothing in the name was swapped.
        if ( string.IsNullOrEmpty( pOriginalPath ) == true )
        {
            pMirroredPath = pOriginalPath;
            return false;
        }

        string mirroredDirectory, mirroredFilename;

        // Only the file name is mirrored; the directory is copied back untouched, so folder names
        // containing Left stay as they are.
        SplitFileDirectory( pOriginalPath, out mirroredDirectory, out mirroredFilename );

        StringBuilder buildMirror = new StringBuilder();

        // Walks the name one character at a time. At each position the first kMirrorMap entry that
        // fully matches on word boundaries wins; otherwise the character is copied as is.
        for ( int n = 0; n < mirroredFilename.Length; n++ )
        {
            int bestFitPatternIndex = -1;

            for ( int kMirrorMapIndex = 0; kMirrorMapIndex < kMirrorMap.Length; kMirrorMapIndex++ )
            {
                int matches = 0;
                // Stops at the first mismatch or at the end of the name, so a pattern cut off by
                // the end leaves matches short and doesn't count.
                for ( int i = 0; i < kMirrorMap[kMirrorMapIndex].Length && n + matches < mirroredFilename.Length; i++ )
                {
                    if ( mirroredFilename[n + matches] == kMirrorMap[kMirrorMapIndex][matches] )
                    {
                        matches++;
                    }
                    else
                    {
                        break;
                    }
                }

                if ( matches == kMirrorMap[kMirrorMapIndex].Length )
                {
                    // Any non-letter counts as a boundary, so '_', '.', digits and the ends of the
                    // name all allow a match: "Wall_L.prefab" swaps to "Wall_R.prefab", while
                    // "Leftover" is left alone.
                    if ( n - 1 >= 0 && char.IsLetter( mirroredFilename[n - 1] ) == true )
                    {
                        continue; // The string immediately before this match was a letter, not a word boundary.
                    }
                    if ( n + matches < mirroredFilename.Length && char.IsLetter( mirroredFilename[n + matches] ) == true )
                    {
                        continue; // The string immediately after this match was a letter, not a word boundary.
                    }

                    bestFitPatternIndex = kMirrorMapIndex;
                    break;
                }
            }

            if ( bestFitPatternIndex != -1 )
            {
                int mirroredPatternIndex;

                // Pairs sit at even/odd indices, so parity gives the partner: index 2 ("left")
                // maps to 3 ("right"), and index 7 ("R") maps to 6 ("L").
                if ( ( bestFitPatternIndex % 2 ) == 0 )
                {
                    mirroredPatternIndex = bestFitPatternIndex + 1;
                }
                else
                {
                    mirroredPatternIndex = bestFitPatternIndex - 1;
                }

                buildMirror.Append( kMirrorMap[mirroredPatternIndex] );
                // Skips the rest of the matched source pattern, and the loop's own n++ covers its
                // last character. The replacement can differ in length, which is why the output is
                // built in a separate buffer.
                n += kMirrorMap[bestFitPatternIndex].Length - 1;
            }
            else
            {
                buildMirror.Append( mirroredFilename[n] );
            }
        }

        pMirroredPath = mirroredDirectory + buildMirror;

        return true;
    }


    /// <summary>
    /// Determines if a ResManpath has a variation suffix.
    /// Always returns -1 if asset path is not valid or if there is no variation.
    /// </summary>
    public static int GetModelPathVariation( string pResManPath )
    {
        if ( pResManPath == null )
        {
            return -1;
        }

        // Assumes a seven-character extension at the end and reads the character just before it,
        // requiring a '.' one place further back. For "Rock.3.prefab" (13 chars) the index is 13 -
        // 8 = 5, the '3', and index 4 is '.'. The extension text itself is never compared.
        int dotPosition = pResManPath.Length - ( kPrefabExtension.Length + 1 );
        if ( dotPosition - 1 >= 0 && pResManPath[dotPosition - 1] == '.' )
        {
            // Subtracting '0' turns '0'..'9' into 0..9. Characters below '0' go negative and
            // characters above '9' exceed kMaxModelVariations - 1 (9); both return -1.
            int suffix = (short)pResManPath[dotPosition] - (short)'0';
            if ( suffix < 0 )
            {
                return -1;
            }
            if ( suffix > kMaxModelVariations - 1 )
            {
                return -1;
            }

            return suffix;
        }

        return -1;
    }


    /// <summary>
    /// Determines if a ResManPath has a variation suffix. Returns -1 if there is none.
    /// </summary>
    public static int GetAssetPathVariation( string pModelPath )
    {
        // Unlike GetModelPathVariation, this finds the digit by pattern anywhere in the path
        // rather than at a fixed offset from the end.
        int pos = GetAssetPathVariationPos( pModelPath );

        if ( pos == -1 )
        {
            return -1;
        }

        return (short)pModelPath[pos] - '0';
    }


    /// <summary>
    /// Returns position of first variation string character, or -1 if not present.
    /// </summary>
    public static int GetAssetPathVariationPos( string pModelPath )
    {
        if ( pModelPath == null )
        {
            return -1;
        }

        // Scans backwards, so the rightmost ".N." wins. pos stops at 3, so the '.' before the
        // digit must be at index 1 or later. For "Rock.2.model.prefab" the first hit is pos 6, and
        // the digit at index 5 is returned.
        int pos = pModelPath.Length;
        while ( --pos >= 3 )
        {
            if ( pModelPath[pos] == '.' && char.IsNumber( pModelPath[pos - 1] ) && pModelPath[pos - 2] == '.' )
            {
                return pos - 1;
            }
        }

        return -1;
    }


    /// <summary>
    /// Returns a string version of an ResManPath with a variation suffix applied. 
    /// Always returns false if asset path is not valid or if there is no variation to set.
    /// </summary>
    public static bool SetAssetPathVariation( string pSrcResManPath, int pVariation, out string pDestResManPath )
    {
        int pos = GetAssetPathVariationPos( pSrcResManPath );
        if ( pos == -1 )
        {
            pDestResManPath = pSrcResManPath;
            return false;
        }

        // Replaces the single digit with the decimal text of pVariation: "Rock.2.model.prefab"
        // with 5 gives "Rock.5.model.prefab". With no ".N." found, the source comes back unchanged
        // with false.
        pDestResManPath = pSrcResManPath.Substring( 0, pos ) + pVariation + pSrcResManPath.Substring( pos + 1 );

        return true;
    }


    /// <summary>
    /// Validates loaded objects with IValidatable interface.
    /// </summary>
    public static void ValidateResManResources( string pPathPrefix = null, string pTheme = null )
    {
        // Start time for the elapsed seconds in the summary log.
        float watchStart = Time.realtimeSinceStartup;

        string[] themes = ResourceMan.ResMan.Instance.GetListOfLoadedThemes();

        int objectsChecked = 0;
        // exceptions and erroredValidations are filled in step, so entry x of one belongs with
        // entry x of the other when logging.
        List<System.Exception> exceptions = new List<System.Exception>();
        List<Object> erroredValidations = new List<Object>();
        List<string> themesChecked = new List<string>();
        for ( int n = 0; n < themes.Length; n++ )
        {
            // A null pTheme checks every loaded theme; otherwise only the theme with that exact
            // name is checked.
            if ( pTheme != null && pTheme != themes[n] )
            {
                continue;
            }

            string[] resources;
            if ( ResourceMan.ResMan.Instance.TryGetLoadedThemeFiles( themes[n], out resources ) == false )
            {
                continue;
            }

            for ( int i = 0; i < resources.Length; i++ )
            {
                // Entries without a '.' are skipped, so only paths with an extension are loaded.
                if ( resources[i].Contains( "." ) == false )
                {
                    continue;
                }

                if ( pPathPrefix != null && resources[i].StartsWith( pPathPrefix ) == false )
                {
                    continue;
                }

                Object erroredItem = ResourceMan.ResMan.Instance.LoadObjectWithTheme<Object>( themes[n], resources[i] );

                GameObject erroredGo = erroredItem as GameObject;
                if ( erroredGo != null )
                {
                    // Only GameObjects with at least one IValidatable somewhere in their children
                    // are instantiated. Other assets are loaded but neither checked nor counted.
                    if ( GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ValidationUtility.IValidatable>( erroredGo ).Length > 0 )
                    {
                        GameObject instanciated;

                        // A ValidationException thrown while instantiating is recorded against the
                        // prefab. The prefab is then skipped without being counted or marking its
                        // theme as checked.
                        try
                        {
                            instanciated = Object.Instantiate( erroredGo ) as GameObject;
                        }
                        catch ( ValidationException v )
                        {
                            exceptions.Add( v );
                            erroredValidations.Add( erroredGo );
                            continue;
                        }

                        ValidationUtility.IValidatable[] validatables = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ValidationUtility.IValidatable>( instanciated );
                        for ( int childItem = 0; childItem < validatables.Length; childItem++ )
                        {
                            // Each validatable runs in its own try, so one failure doesn't stop
                            // the remaining checks on the same instance.
                            try
                            {
                                validatables[childItem].RunValidation();
                            }
                            catch ( System.Exception e )
                            {
                                exceptions.Add( e );
                                erroredValidations.Add( erroredItem );
                            }
                        }

                        // In the editor outside play mode Destroy can't be used, so the temporary
                        // copy goes through DestroyImmediate; otherwise Destroy removes it at the
                        // end of the frame.
                        if ( Application.isEditor == true && Application.isPlaying == false )
                        {
                            Object.DestroyImmediate( instanciated );
                        }
                        else
                        {
                            Object.Destroy( instanciated );
                        }

                        objectsChecked++;

                        // A theme is listed only after at least one of its objects has been
                        // validated.
                        if ( themesChecked.Contains( themes[n] ) == false )
                        {
                            themesChecked.Add( themes[n] );
                        }
                    }
                }
            }
        }

        // Releases loaded assets that nothing references any more after the checks.
        Resources.UnloadUnusedAssets();

        float watchEnd = Time.realtimeSinceStartup - watchStart;

        for ( int x = 0; x < exceptions.Count; x++ )
        {
            // The object is passed as log context, so selecting the message in the console
            // highlights it.
            Debug.LogError( "[Validation] Failed: " + exceptions[x].Message, erroredValidations[x] );
        }

        string themesChecked_ = string.Empty;
        for ( int n = 0; n < themesChecked.Count; n++ )
        {
            themesChecked_ += themesChecked[n] + ", ";
        }

        // Theme names each carry a trailing ", ", e.g. "(2) Base, City, ".
        string log = string.Format( "[Validation] {0} in {1} seconds. Exceptions raised: {2} Objects checked: {3} Themes Checked: ({4}) {5}",
                                    exceptions.Count == 0 ? "Succeeded" : "Failed",
                                    watchEnd.ToString( "f2" ),
                                    exceptions.Count,
                                    objectsChecked,
                                    themesChecked.Count,
                                    themesChecked_ );
        if ( string.IsNullOrEmpty( pPathPrefix ) == false )
        {
            log += " Root: " + pPathPrefix;
        }
        if ( exceptions.Count == 0 )
        {
            Debug.Log( log );
        }
        else
        {
            Debug.LogError( log );
        }
    }


    /// <summary>
    /// Validates a list of objects, optionally instantiating them first. If running on already instantiated prefabs, set pInstantiateFirst to false.
    /// </summary>
    public static void ValidateObjects<T>( IList<T> pObjects, bool pInstantiateFirst, bool pQuiet ) where T : Object
    {
        float watchStart = Time.realtimeSinceStartup;

        List<System.Exception> exceptions = new List<System.Exception>();
        List<Object> erroredValidations = new List<Object>();

        int objectsChecked = 0;
        // Non-GameObjects, and GameObjects without an IValidatable, are skipped and not counted.
        for ( int i = 0; i < pObjects.Count; i++ )
        {
            Object erroredItem = pObjects[i];

            GameObject erroredGo = erroredItem as GameObject;
            if ( erroredGo != null )
            {
                if ( GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ValidationUtility.IValidatable>( erroredGo ).Length > 0 )
                {
                    GameObject go;
                    // When pInstantiateFirst is false the checks run on the given object itself,
                    // and it is not destroyed afterwards.
                    if ( pInstantiateFirst == true )
                    {
                        go = Object.Instantiate( erroredGo ) as GameObject;
                    }
                    else
                    {
                        go = erroredGo;
                    }

                    ValidationUtility.IValidatable[] validatables = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<ValidationUtility.IValidatable>( go );
                    for ( int n = 0; n < validatables.Length; n++ )
                    {
                        try
                        {
                            validatables[n].RunValidation();
                        }
                        catch ( System.Exception e )
                        {
                            exceptions.Add( e );
                            // The original list item, not the copy, is recorded so the log points
                            // at the caller's object.
                            erroredValidations.Add( erroredItem );
                        }
                    }

                    if ( pInstantiateFirst == true )
                    {
                        if ( Application.isEditor == true && Application.isPlaying == false )
                        {
                            Object.DestroyImmediate( go );
                        }
                        else
                        {
                            Object.Destroy( go );
                        }
                    }

                    objectsChecked++;
                }
            }
        }

        Resources.UnloadUnusedAssets();

        float watchEnd = Time.realtimeSinceStartup - watchStart;

        for ( int i = 0; i < exceptions.Count; i++ )
        {
            Debug.LogError( "[Validation] Failed: " + exceptions[i].Message, erroredValidations[i] );
        }

        // Individual failures are always logged above; pQuiet only suppresses the summary when
        // there were none.
        if ( ( pQuiet == false ) || ( exceptions.Count > 0 ) )
        {
            string log = string.Format( "[Validation] Complete in {0} seconds. Exceptions raised: {1} Objects checked: {2} ",
                                                 watchEnd.ToString( "f2" ),
                                                 exceptions.Count,
                                                 objectsChecked );
            if ( exceptions.Count == 0 )
            {
                Debug.Log( log );
            }
            else
            {
                Debug.LogError( log );
            }
        }
    }


    /// <summary>
    /// Walks from the collider's own transform up through each parent and returns the nearest
    /// ColliderMeta. If none turns up by the root, it returns false with pColliderMeta null.
    /// </summary>
    public static bool FindFirstColliderMetaData( Collider pCollider, out ColliderMeta pColliderMeta )
    {
        Transform tx = pCollider.transform;

        do
        {
            pColliderMeta = tx.GetComponent<ColliderMeta>();
            if ( pColliderMeta != null )
            {
                return true;
            }

            tx = tx.parent;
        }
        while ( tx != null );

        return false;
    }


    public static ITrackObjectTrackView TryCreateCutsceneObject( Collider pCollider, Vector3 pTargetWorldPos, Quaternion pTargetWorldRotation, out eCollisionCutsceneType pCutsceneType )
    {
        ColliderMeta data;
        // The return value is ignored because the null check on data below covers the not-found
        // case.
        FindFirstColliderMetaData( pCollider, out data );
        TrackObjectCollision trackCollision = pCollider.gameObject.GetComponentInParent<TrackObjectCollision>();

        // A cutscene needs a TrackObjectCollision above the collider, a ColliderMeta, and a
        // cutscene type other than None; otherwise no clone is made.
        if ( trackCollision == null || data == null || data.cutsceneInfo.type == eCollisionCutsceneType.None )
        {
            pCutsceneType = eCollisionCutsceneType.None;
            return null;
        }

        ITrackObjectTrackView view = trackCollision.gameObject.GetInterfaceInParent<ITrackObjectTrackView>();

        // Clones the whole GameObject that carries the track view, then detaches the clone so it
        // sits at the scene root.
        ITrackObjectTrackView cutsceneView = Object.Instantiate( view.gameObject ).GetInterface<ITrackObjectTrackView>();
        pCutsceneType = data.cutsceneInfo.type;

        cutsceneView.transform.parent = null;

        // meshSpace is the cutscene marker's pose relative to the view's root. Multiplying the
        // target pose by its inverse gives the root pose that puts the clone's marker exactly at
        // pTargetWorldPos and pTargetWorldRotation.
        Matrix4x4 meshSpace = view.transform.worldToLocalMatrix * data.cutsceneInfo.marker.localToWorldMatrix;
        Matrix4x4 cutSceneObject = Matrix4x4.TRS( pTargetWorldPos, pTargetWorldRotation, Vector3.one ) * meshSpace.inverse;

        // Column 3 of the matrix holds the translation.
        cutsceneView.transform.position = cutSceneObject.GetColumn( 3 );
        cutsceneView.transform.rotation = cutSceneObject.GetRotation();

        return cutsceneView;
    }

    public static Object TryGetPrefab(Object pSceneObj)
    {
        return pSceneObj;
    }

    /// <summary>
    /// Uses the object's name as its path; a null object gives null.
    /// </summary>
    public static string TryGetPrefabPath(Object pGameObject)
    {
        if (pGameObject == null) { return null; }
        return pGameObject.name;
    }
}

/*
 * Singleton that, on Start, reads the build number from a buildInformation JSON text asset in
 * Resources into m_Version and then reports the build number and build config as application data;
 * a missing asset or a missing buildNumber key logs an error and leaves m_Version unchanged.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using MiniJSON;


public class GallavikLog : SingletonMonoBehaviour<GallavikLog>
{
	// Public members
	public string m_Version = string.Empty;
	
        // Private members
	

	//Added MoonBug data request function that formats build config into a string.
	private string m_BuildConfig = string.Empty;
	
    /// <summary>
    /// Joins the variant and m_BuildConfig as "variant/config" when they differ; when they are
    /// equal, only the variant is returned.
    /// </summary>
    public string GetBuildConfig()
    {
        string hugoVariant = string.Empty;
        if (hugoVariant != m_BuildConfig)
        {
            return hugoVariant + "/" + m_BuildConfig;
        }
        return hugoVariant;
    }

    void Start ()
	{
		const string BuildInformationFile = "buildInformation";
		
		TextAsset buildInformationFileResource = (TextAsset)Resources.Load(BuildInformationFile, typeof(TextAsset));

        if (buildInformationFileResource != null)
        {
            Dictionary<string, object> dict = Json.Deserialize(buildInformationFileResource.text) as Dictionary<string, object>;
            if (dict.ContainsKey("buildNumber"))
            {
                m_Version = dict["buildNumber"].ToString();
            }
            else
            {
                Debug.LogError("[Application] buildInformation does not contain 'buildNumber' entry");
            }
        }
        else
        {
            Debug.LogError("[Application] buildInformation text asset missing. No build numbers available");
        }

		// Log current app information
		MoonBug.ApplicationData((int)MoonBug.ApplicationDataIndex.Build, String.Format("Build Number: " + m_Version));
		MoonBug.ApplicationData((int)MoonBug.ApplicationDataIndex.Config, String.Format("Config: " + GetBuildConfig()));
    }

}

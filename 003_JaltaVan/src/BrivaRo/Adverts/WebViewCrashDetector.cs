using System.Collections;
using System.Collections.Generic;
using UnityEngine;
// This is a soft fix for Android 5 crashes originating from the WebView class.
// There are some unreleased crashes that seem to be ignorable but they sometimes crash
// the ads as well depending on the google security patches so the whitelist is used to 
// turn those off as well.
namespace BrivaRo.Adverts
{
    public class WebViewCrashDetector : SingletonMonoBehaviour<WebViewCrashDetector>
    {
        private const bool DEFAULT_WHITELIST_RESPONSE = true;
        private const string CHECK_FLAG_KEY = "CrashCheckActive";
        private const string LOCAL_TRIGGER_INDEX_KEY = "LocalTriggerIndex";
        private const int CHECK_DELAY_SECONDS = 5;

        private List<string> _whiteList;

        bool _whitelistActive = false;
        bool _isDisabledByServer = false;
        int _serverTriggerIndex = -1;
        int _localTriggerIndex = -1;

        public void Start()
        {
            DontDestroyOnLoad(gameObject);

            if (!User.Instance.GetSetting(LOCAL_TRIGGER_INDEX_KEY, out _localTriggerIndex))
                _localTriggerIndex = -1;

            Debug.Log("WebViewCrashDetector: LocalTriggerIndex is " + _localTriggerIndex);

            bool checkFlagBuffer = false;
            // Retrieve the check flag and see if it is still marked as active. If so, we have crashed.
            // Upon launching a second time.
            if (User.Instance.GetSetting(CHECK_FLAG_KEY, out checkFlagBuffer))
            {
                if (checkFlagBuffer == true)
                {
                    Debug.Log("WebViewCrashDetector: Check flag is still set. Crash detected. Hold on to your hats! She's going down!");
                    _whitelistActive = true;
                }
                else
                {
                    Debug.Log("WebViewCrashDetector: Check flag is deactivated. A crash did not occur during a previous check.");
                    _whitelistActive = false;
                }
            }
            else
            {
                Debug.Log("WebViewCrashDetector: Check flag was never set. Must be a clean install/data clear/update from 1.02");
            }
        }

        public void setWhitelist(string serverFlag)
        {
            // if whitelist doesn't exist, create a new one.
            if (_whiteList == null)
                _whiteList = new List<string>();

            _whiteList.Clear();
            _whiteList.AddRange(serverFlag.Split('|'));
            _whiteList.RemoveAt(0);
        }

        public void setServerTriggerIndex(int index)
        {
            if (index == 0)
            {
                _isDisabledByServer = true;
                _localTriggerIndex = 0;
                _serverTriggerIndex = 0;
                User.Instance.SetSetting(CHECK_FLAG_KEY, false);
            }
            else {
                _serverTriggerIndex = index;

                if(_serverTriggerIndex > _localTriggerIndex)
                {
                    _whitelistActive = false;
                    User.Instance.SetSetting(CHECK_FLAG_KEY, false);
                }
            }
        }
            

        // Assumes query is passed in as lower case. The whitelist is passed as lower case from the server.
        public bool isWhitelisted(string item)
        {
            if (!_isDisabledByServer && _whitelistActive && _whiteList != null)
                return _whiteList.Contains(item.ToLower());
            else
            {
                return true;
            }
        }

        // Gets called any time an ad is requested.
        public void setCheckFlag()
        {
            // Check to see if the check flag needs to be set. Primarily for the first time app is run.
            // This will assume that the first time we cal play an ad, it will be the earliest trigger setting
            // post download of the whitelist.
            if ( _localTriggerIndex < _serverTriggerIndex && !_isDisabledByServer)
            {
                _localTriggerIndex = _serverTriggerIndex;
                User.Instance.SetSetting(LOCAL_TRIGGER_INDEX_KEY, _localTriggerIndex);
                User.Instance.SetSetting(CHECK_FLAG_KEY, true);
            }
        }

        // Starts a delayed clearing of the check flag, called from each separate ad type.
        public void beginCheck()
        {
            if (_localTriggerIndex < _serverTriggerIndex && !_isDisabledByServer)
                StartCoroutine(delayedFlagCheck());
        }


        IEnumerator delayedFlagCheck()
        {
            yield return new WaitForSeconds(CHECK_DELAY_SECONDS);
            User.Instance.SetSetting(CHECK_FLAG_KEY, false);
        }
    }
}

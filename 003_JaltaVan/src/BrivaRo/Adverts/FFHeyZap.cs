using System;
using System.Collections;
using System.Collections.Generic;
using Heyzap;
using UnityEngine;

// Adapter for the Heyzap Ad provider
namespace BrivaRo.Adverts
{
	public class FFHeyZap : MonoBehaviour, IAdProvider
	{
		private Action<AdvertDisplayResult> _callback;

		private int _adRefetchCooldown = 1;
		private int _adRefetchScaler = 2;

		private bool _isEnabled = true;
        private bool _receivedLinkedCallback = false;
        private bool _videoIncomplete = false;

        #region AdProvider

        // Static singleton method
        public static FFHeyZap Instance { get; private set; }

		// Creates a new ad provider as a child of the parent
		public static FFHeyZap GetOrCreateGameObject(Transform parent) 
		{
			if(Instance == null)
		    {                
                FuzzNetAdManager.DebugLog("GetOrCreate FFHeyZap");
            	GameObject heyzapHolder = new GameObject("FFHeyZap");        		
        		Instance = heyzapHolder.AddComponent<FFHeyZap>();
				heyzapHolder.transform.parent = parent;
                FuzzNetAdManager.DebugLog("GetOrCreate FFHeyZap Complete");
            }
        	return Instance;
		}		

		// Initialise Fetches ads of INTERSTITIAL (int 0) and INCENTIVIZED (int 1) types
		public void init(Dictionary<string,object> lInitData, string[] lTags) 
		{
			string apiKey = lInitData["id"] as string;
            FuzzNetAdManager.DebugLog("FFHeyZap Init");
            
			HeyzapAds.Start(apiKey, 0);
			HeyzapAds.Start(apiKey, 1);

            HZInterstitialAd.SetDisplayListener(InterstitialDisplayListener);
            HZIncentivizedAd.SetDisplayListener(VideoDisplayListener);

			HZInterstitialAd.Fetch();			
			HZIncentivizedAd.Fetch();

            // This will fetch the ad for all tags passed in.
            for(int i = 0; i < lTags.Length; i++)
            {
                if (!string.IsNullOrEmpty(lTags[i]))
                {                    
                    FuzzNetAdManager.DebugLog("FFHeyZap Fetching adverts for tag: " + lTags[i]);
                    HZInterstitialAd.Fetch(lTags[i]);
                    HZIncentivizedAd.Fetch(lTags[i]);
                }
            }

            FuzzNetAdManager.DebugLog("FFHeyZap Init Complete");
		}

		public string getName() { return "HeyZap"; }

        public bool isAvailable(FFAdSector.AdType type, string tag = "") 
		{
            FuzzNetAdManager.DebugLog("FFHeyZap Check Available: " + type + " tag:" + tag);
            if (_isEnabled)
            {
                if (type == FFAdSector.AdType.Interstitial)
                    return HZInterstitialAd.IsAvailable(tag);
                else if (type == FFAdSector.AdType.RewardedVideo)
                    return HZIncentivizedAd.IsAvailable(tag);
            }

            return false;
		}
        
        //Shows interstitial ads of INTERSTITIAL (int 0) and INCENTIVIZED (int 1) types
        public void showAd(FFAdSector.AdType type, string tag, Action<AdvertDisplayResult> callback)
        {
            FuzzNetAdManager.DebugLog("FFHeyZap Show Ad " + type + " tag:" + tag);
            if (isAvailable(type, tag))
            {
                _callback = callback;
                if (type == FFAdSector.AdType.Interstitial)
                {
                    HZInterstitialAd.ShowWithOptions(new HZShowOptions { Tag = tag });
                }
                else if (type == FFAdSector.AdType.RewardedVideo)
                {
                    HZIncentivizedAd.ShowWithOptions(new HZIncentivizedShowOptions { Tag = tag });
                }
            }
            else
            {
                // no ad to show, return immediately
                _callback = callback;
                triggerCallback(AdvertDisplayResult.NotReady);
            }
        }


        #endregion

        private void triggerCallback(AdvertDisplayResult result)
        {
            if(_callback != null)
            {
                _callback(result);
                _callback = null;
            }
        }

		public bool isEnabled()
		{
			return _isEnabled;
		}

		public void setEnabled(bool lEnabled)
		{
			_isEnabled = lEnabled;
		}

        #region Interstitial Ads Callbacks

        void InterstitialDisplayListener(string state, string tag)
        {
            FuzzNetAdManager.DebugLog("FFHeyZap Interstitial State Changed: " + state);

            if (state.Equals("hide"))
            {
                OnAdDismissed();
                HZInterstitialAd.Fetch(tag);
            }
            else if (state.Equals("failed"))
            {
                // HeyZap failed to show us a video because they haven't finished
                // buffering one yet, or because the user doesn't have a network connection.
                OnAdFailed();
                HZInterstitialAd.Fetch(tag);
            }
            else if (state.Equals("fetch_failed"))
            {
                StartCoroutine(AdRefetchCR(tag));
            }
            else
            {
                _adRefetchCooldown = 1;
            }
        }

        // Attempting to refetch with increasing cooldown period
        IEnumerator AdRefetchCR(string tag)
        {
            yield return new WaitForSeconds(_adRefetchCooldown);
            _adRefetchCooldown *= _adRefetchScaler;
            HZInterstitialAd.Fetch(tag);
        }

        #endregion

        #region Incentivized Ads Callbacks

        void VideoDisplayListener(string state, string tag)
        {
            FuzzNetAdManager.DebugLog("FFHeyZap Video State Changed: " + state);

            if (state.Equals("hide"))
            {
                // The video was dismissed.
                // You can either show the next video or continue your app.

                // Heyzap will give end the hide state multiple times simultaneously, but not normally when 
                // other dialogues are shown in addition (ie supersonic warning screens)
                // This means that we need to wait for each hide callback before calling ad dismissed.
                if (_receivedLinkedCallback)
                {
                    _receivedLinkedCallback = false;
                    OnAdDismissed();
                }
                else _receivedLinkedCallback = true;
            }
            else if (state.Equals("failed"))
            {
                // HeyZap failed to show us a video because they haven't finished
                // buffering one yet, or because the user doesn't have a network connection.
                OnAdFailed();
                HZIncentivizedAd.Fetch(tag);
            }
            else if (state.Equals("incentivized_result_complete"))
            {
                // flag a video as completed
                // Represents a full view of a video.
                // You can give rewards to the user here.
                HZIncentivizedAd.Fetch(tag);

                if (_receivedLinkedCallback)
                {
                    _receivedLinkedCallback = false;
                    OnAdDismissed();
                }
                else _receivedLinkedCallback = true;
            }
            else if (state.Equals("incentivized_result_incomplete"))
            {
                // User didn't watch the whole video
                _videoIncomplete = true;
                HZIncentivizedAd.Fetch(tag);

                if (_receivedLinkedCallback)
                {
                    _receivedLinkedCallback = false;
                    OnAdDismissed();
                }
                else _receivedLinkedCallback = true;
            }
            else if (state.Equals("fetch_failed"))
            {
                // video failed to load
                // No back filling or other providers here,
                // so just fetch the video again.
                HZIncentivizedAd.Fetch(tag);
            }
        }

        #endregion
        void OnAdDismissed()
        {
            if(_callback != null)
            {
                _callback(_videoIncomplete ? AdvertDisplayResult.Failed : AdvertDisplayResult.Complete);
                _callback = null;
            }
            _videoIncomplete = false;
        }

        void OnAdFailed()
        {
            if(_callback != null)
            {                
                _callback(AdvertDisplayResult.Failed);
                _callback = null;
            }
        }
	}
}

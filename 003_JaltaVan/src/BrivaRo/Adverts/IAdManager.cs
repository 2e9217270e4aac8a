/*
 * Shows adverts by sector name, choosing among the advert networks; told when the app is paused
 * or resumed.
 */
using System;

namespace BrivaRo.Adverts
{
    public interface IAdManager
    {
        void handleActiveStateChange(bool paused);

        bool isAdSectorAvailable(string lSectorName);

        void showAd(string lSectorName, Action<AdvertDisplayResult> callback);
    }
}

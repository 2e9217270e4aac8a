/*
 * An advert network: set up with its server settings and the tags it serves, asked whether it
 * has an advert of a type ready for a tag, and asked to show one, reporting the outcome.
 */
using System;
using System.Collections.Generic;

namespace BrivaRo.Adverts
{
    public interface IAdProvider
    {
        string getName();

        void init(Dictionary<string, object> lInitData, string[] lTags);

        bool isAvailable(FFAdSector.AdType type, string tag);

        void showAd(FFAdSector.AdType type, string tag, Action<AdvertDisplayResult> callback);
    }
}

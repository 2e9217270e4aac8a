/*
 * The outcome of showing an advert: it was shown through to the end, no advert was ready, or
 * showing it failed. The library's versions spell a shown advert several ways; all of them are
 * the same value.
 */
namespace BrivaRo.Adverts
{
    public enum AdvertDisplayResult
    {
        Success,
        NotReady,
        Failed,

        SUCCESS = Success,
        DISPLAYED = Success,
        Complete = Success,
        Ready = Success,
    }
}

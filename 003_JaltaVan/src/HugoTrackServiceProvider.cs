/// <summary>
/// Carries the coin stream and endless-track controllers for track code; the boss controller passes
/// only a coin stream, with null for the other.
/// </summary>
public class HugoTrackServiceProvider : TrackServiceProvider
{
    public HugoTrackServiceProvider(CoinStreamController pCoinStreamController, EndlessTrackController pEndlessTrackController)
    {
        coinStreamController     = pCoinStreamController;
        endlessTrackController   = pEndlessTrackController;
    }

    public CoinStreamController     coinStreamController     { get; private set; }
    public EndlessTrackController   endlessTrackController   { get; private set; } 
}

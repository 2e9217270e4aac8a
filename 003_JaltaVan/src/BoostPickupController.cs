/*
 * Gives the stretch of track where sky coins are laid while the runner flies a boost. When a boost
 * start or a trollcopter begins, the runner works out from its duration and his speeds where he
 * will be up in the air and for how far; sky pickups are shown from there, over that length plus
 * a margin, until the boost ends or the run is reset. Distances are unscaled track distances.
 */
using UnityEngine;

public class BoostPickupController : SingletonMonoBehaviour<BoostPickupController>
{
    /// <summary>
    /// Seconds at sky speed before a trollcopter's sky coins begin.
    /// </summary>
    [SerializeField]
    private float m_SkyCoinStartDelay = 0.5f;
    /// <summary>
    /// The distance past the boost's own end that is still given sky coins.
    /// </summary>
    [SerializeField]
    private float m_LengthExtension = 20f;

    private ePickups m_ActiveBoost;

    public bool shouldShowSkyCoins { get; private set; }

    public float startDistanceUnscaled { get; private set; }

    public float boostLengthExtended { get; private set; }

    private void Start()
    {
        PickupManager lPickups = SingletonMonoBehaviour<PickupManager>.Instance;
        lPickups.AddPickupEventDelegate(ePickups.BoostStart, OnBoostChanged);
        lPickups.AddPickupEventDelegate(ePickups.Trollcopter, OnBoostChanged);
        SingletonMonoBehaviour<GameController>.Instance.OnRunWillReset += OnRunWillReset;
    }

    private void OnBoostChanged(ePickups pPickup, bool pEnabled)
    {
        if (!pEnabled)
        {
            if (pPickup == m_ActiveBoost)
            {
                shouldShowSkyCoins = false;
            }
            return;
        }

        HugoController lHugo = SingletonMonoBehaviour<HugoController>.Instance;
        float lDuration = SingletonMonoBehaviour<PickupManager>.Instance.GetUpgradedDuration(pPickup);
        float lStart;
        float lLength;
        if (pPickup == ePickups.Trollcopter)
        {
            lHugo.CalculateSkyCoinDistances(lDuration, m_SkyCoinStartDelay, out lStart, out lLength);
        }
        else
        {
            lStart = lHugo.DistanceUnscaled;
            lHugo.CalculateStartBoostDistances(lDuration, out lLength);
        }
        m_ActiveBoost = pPickup;
        startDistanceUnscaled = lStart;
        boostLengthExtended = Mathf.Max(0f, lLength) + m_LengthExtension;
        shouldShowSkyCoins = true;
    }

    private void OnRunWillReset()
    {
        shouldShowSkyCoins = false;
    }
}

/*
 * Shows the death cutscene screen, filling the hint label from HintManager and switching from any
 * running cutscene to HugoController's death sequence. It hides itself once CutsceneManager stops
 * playing, and hiding stops the cutscene and resets HugoController to the origin with no rotation.
 */
using UnityEngine;

public class DeathCutsceneScreen : UISingletonScreen<DeathCutsceneScreen>
{
    [SerializeField] UILabel m_HintLabel;

    // inherited Properties ---

    protected override string m_ScreenName 
    {
        get { return "DeathCutscene"; }
    }

    // inherited Methods ---

    public override void ShowMenu()
    {
        base.ShowMenu();

        if (m_HintLabel != null) 
        {
            m_HintLabel.text = HintManager.Instance.GetHint();
        }

        // Any running cutscene is stopped before HugoController starts its death sequence.
        CutsceneManager.Instance.StopCutscene();
        HugoController.Instance.DeathCutscene();
    }

    public override void HideMenu()
    {
        CutsceneManager.Instance.StopCutscene();
        HugoController.Instance.SetInitialPositionAndRotation(Vector3.zero, Quaternion.identity);

        base.HideMenu();
    }

    // Unity Methods ---

    private void Update()
    {
        if (IsScreenActive == true) 
        {
            // Polled every frame while the screen is active.
            if (CutsceneManager.Instance.IsPlaying == false) 
            {
                HideMenu();
            }
        }
    }
}

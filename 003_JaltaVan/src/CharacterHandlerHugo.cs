/*
 * Extends the base character handler for one runner. Init decides whether the instance is the main
 * runner, the opposite one or a UI copy. Only the main runner finds the floor, listens to
 * HugoController actions and plays audio. Each LateUpdate does state-specific work first, then
 * hands over to the base face update. That work is footsteps in the Boss state, or moving the
 * shared floor under the shadow bone in the main menu. Outfits are tinted with the current track
 * tint except on UI copies.
 */
using BrivaRo;
using BrivaRo.LorraNor;
using UnityEngine;

public class CharacterHandlerHugo : CharacterHandler
{
    [Header("- Footsteps -")]
    public float m_FoostepThreshold;
    public AudioPoolRandomClip m_FootSound;
    public Transform m_LeftFootBoneTransform;
    public Transform m_RightFootBoneTransform;

    [Header("~ Audio ~")]
    public AudioPoolRandomClip m_AudioJump;
    public AudioPoolRandomClip m_AudioLand;
    public AudioPoolRandomClip m_AudioSlam;
    public AudioPoolRandomClip m_AudioDuck;
    public AudioPoolRandomClip m_AudioDoubleJump;
    public AudioPoolRandomClip m_AudioLaneSwap;
    public AudioPoolRandomClip m_AudioGlance;
    public AudioPoolRandomClip m_AudioScream;
    public AudioPoolRandomClip m_AudioDeath;

    public enum CharacterType
    {
        Main,
        Opposite,
        UI
    }

    /// <summary>
    /// Per-foot latches that stay true while the foot is near the floor, so one contact plays one
    /// sound rather than one per frame.
    /// </summary>
    private bool m_LeftFootDown;
    private bool m_RightFootDown;

    /// <summary>
    /// Stays UI until Init is called, and a UI instance gets no footsteps, action sounds or track
    /// tint.
    /// </summary>
    private CharacterType m_CharacterType = CharacterType.UI;
    private Transform m_Floor;

    public bool Opposite
    {
        get { return (m_CharacterType == CharacterType.Opposite); }
    }

    /// <summary>
    /// Only a Main call resolves m_Floor and subscribes to the action callback, so footsteps and
    /// action sounds need this first.
    /// </summary>
    public void Init(string lCharacterName, CharacterType lCharacterType)
    {
        CharacterName = lCharacterName;

        m_CharacterType = lCharacterType;

        if (m_CharacterType == CharacterType.Main)
        {
            m_Floor = HugoController.Instance.transform.FindChild("Floor");

            HugoController.Instance.CharacterActionCallback += CharacterActionCallback;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        HugoController.Instance.CharacterActionCallback -= CharacterActionCallback;
    }

    public override void LateUpdate()
    {
        switch (GameController.Instance.state)
        {
            case GameController.State.Boss:
                DoFootsteps();
                break;

            case GameController.State.MainMenu:
                // Only x and z follow the shadow bone; y keeps the height ResetShadow took from
                // the runner transform.
                if (m_ShadowBoneTransform != null)
                {
                    m_ShadowPos.x = m_ShadowBoneTransform.position.x;
                    m_ShadowPos.z = m_ShadowBoneTransform.position.z;

                    HugoController.Instance.m_FloorTransform.position = m_ShadowPos;
                }
                break;
        }

        base.LateUpdate();
    }

    protected override void OnItemLoadComplete(AssetBundleLoadedArgs obj)
    {
        base.OnItemLoadComplete(obj);

        // Runs after the base handler, so when no callback was pending the new outfit already
        // exists and takes the tint.
        if (m_CharacterType != CharacterType.UI)
        {
            CharacterTint(TrackTintMgr.Instance.CurrentTint);
        }
    }

    /// <summary>
    /// Edge-triggered: a foot below m_FoostepThreshold above the floor plays one clip and latches,
    /// re-arming once it rises to the threshold or above. With threshold 0.05, heights 0.08, 0.03,
    /// 0.02, 0.06, 0.04 sound at 0.03 and 0.04 only.
    /// </summary>
    void DoFootsteps()
    {
        if (m_CharacterType == CharacterType.Main)
        {
            if (m_LeftFootBoneTransform != null && m_RightFootBoneTransform != null)
            {
                if (m_Floor != null)
                {
                    if (m_LeftFootBoneTransform.position.y - m_Floor.position.y < m_FoostepThreshold)
                    {
                        if (!m_LeftFootDown)
                        {
                            m_LeftFootDown = true;
                            m_FootSound.PlayClip();
                        }
                    }
                    else
                    {
                        m_LeftFootDown = false;
                    }

                    if (m_RightFootBoneTransform.position.y - m_Floor.position.y < m_FoostepThreshold)
                    {
                        if (!m_RightFootDown)
                        {
                            m_RightFootDown = true;
                            m_FootSound.PlayClip();
                        }
                    }
                    else
                    {
                        m_RightFootDown = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps HugoController actions to clips for the main runner only; Revive and unlisted actions
    /// play nothing.
    /// </summary>
    void CharacterActionCallback(HugoController.eAction lAction)
    {
        if (m_CharacterType == CharacterType.Main)
        {
            switch (lAction)
            {
                case HugoController.eAction.Jumnp:
                    m_AudioJump.PlayClip();
                    break;

                case HugoController.eAction.DoubleJump:
                    m_AudioDoubleJump.PlayClip();
                    break;

                case HugoController.eAction.Land:
                    m_AudioLand.PlayClip();
                    break;

                case HugoController.eAction.Duck:
                    m_AudioDuck.PlayClip();
                    break;

                case HugoController.eAction.Slam:
                    m_AudioSlam.PlayClip();
                    break;

                case HugoController.eAction.LaneChange:
                    m_AudioLaneSwap.PlayClip();
                    break;

                case HugoController.eAction.Glance:
                    m_AudioGlance.PlayClip();
                    break;

                case HugoController.eAction.Scream:
                    m_AudioScream.PlayClip();
                    break;

                case HugoController.eAction.Death:
                    m_AudioDeath.PlayClip();
                    break;

                case HugoController.eAction.Revive:
                    break;
            }
        }
    }
}

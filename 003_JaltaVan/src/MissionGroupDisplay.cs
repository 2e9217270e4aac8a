/*
 * Lays out a vertical stack of mission cards with index 0 on top, each sliding up into its slot
 * after a staggered delay. Cards are found again by the child name Mission_ plus the mission name,
 * so names must be unique within a group. Skipping pops the top card, slides the rest up one slot
 * and appends the replacement mission at the bottom. OnCardSlideComplete reports each finished
 * slide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionGroupDisplay : MonoBehaviour
{
	public event Action OnCardSlideComplete;

	[SerializeField]
	private GameObject m_MissionCardTemplate;

	[SerializeField]
	private int m_VisibleLimit;

	[SerializeField]
	private int m_Spacing;

	[SerializeField]
	[Range(0f, 1f)]
	private float m_DarkenScale;

	[SerializeField]
	private float m_AnimDelayOffset;

	[SerializeField]
	private bool m_ForceComplete;

	[Header("- Transition Out -")]
	[SerializeField]
	private float m_TOAlphaDuration;

	[SerializeField]
	private float m_TOPositionDuration;

	[SerializeField]
	private Vector3 m_TOPosition;

	/// <summary>
	/// Order matches the card stack. The list overload of Init keeps the caller's list, so PopTop
	/// and PushNew change that list too.
	/// </summary>
	private List<Mission> m_Missions;

	/// <summary>
	/// Holds the mission between the yes/no prompt and its confirmation.
	/// </summary>
	private Mission m_SkippingMission;

	private bool m_AllowSkip;

	private EventDelegate m_SlideCallback;

	public MissionCard TopCard
	{
		get
		{
			// Assumes at least one mission, and returns null if no child has the top mission's
			// name.
			Transform lCardTransform = transform.FindChild("Mission_" + m_Missions[0].m_Name);
			if (lCardTransform != null)
			{
				return lCardTransform.GetComponent<MissionCard>();
			}
			return null;
		}
	}

	public float Spacing => m_Spacing;

	public void Init(Mission[] lMissions, bool lAllowSkip, bool lAnimate = true)
	{
		Init(new List<Mission>(lMissions), lAllowSkip, lAnimate);
	}

	public void Init(List<Mission> lMissions, bool lAllowSkip, bool lAnimate = true)
	{
		m_AllowSkip = lAllowSkip;
		m_SlideCallback = new EventDelegate(_OnSlideComplete);
		// Earlier cards are destroyed, so calling Init again rebuilds the whole stack.
		Generic.DestroyChildren(transform);
		m_Missions = lMissions;
		for (int i = 0; i < m_Missions.Count; i++)
		{
			MissionCard lCard = CreateTile(m_Missions[i], i);
			UpdateCardPosition(lCard, i, lCreation: true, lAnimate);
		}
	}

	private MissionCard CreateTile(Mission lMission, int lIndex)
	{
		GameObject lCardObject = Instantiate<GameObject>(m_MissionCardTemplate);
		lCardObject.name = "Mission_" + lMission.m_Name;
		Generic.ObjectAttach(lCardObject.transform, transform);
		MissionCard component = lCardObject.GetComponent<MissionCard>();
		component.SetDepth(3);
		// Binds SkipMission by name with this mission as its argument; the card gets it only when
		// skipping is allowed.
		EventDelegate lSkipDelegate = new EventDelegate(this, "SkipMission");
		lSkipDelegate.parameters[0].value = lMission;
		component.Init(lMission, m_AllowSkip ? lSkipDelegate : null, m_ForceComplete);
		// Cards beyond the visible limit start hidden; UpdateCardPosition may show them later but
		// never hides one.
		component.gameObject.SetActive(lIndex < m_VisibleLimit);
		return component;
	}

	public void SkipMission(Mission lMissionData)
	{
		// Completed missions cannot be skipped. The prompt's confirm text is formatted with the
		// mission's skip cost.
		if (lMissionData.IsComplete())
		{
			return;
		}
		m_SkippingMission = lMissionData;
		UISingletonScreen<Message>.Instance.DisplayYesNoMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Missions_SkipMission.ToString()), string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Missions_SkipMissionConfirm.ToString()), m_SkippingMission.GetSkipCost), _ConfirmSkip, null, string.Empty);
	}

	private void _ConfirmSkip()
	{
		if (m_SkippingMission != null)
		{
			// Passes itself as the callback; only a non-null replacement mission changes the
			// stack.
			Mission lNewMission = SingletonMonoBehaviour<MissionManager>.Instance.SkipMission(m_SkippingMission, _ConfirmSkip);
			if (lNewMission != null)
			{
				PopTop();
				m_SkippingMission = null;
				PushNew(lNewMission);
			}
		}
	}

	private void UpdateCardPosition(MissionCard lCard, int lCardIndex, bool lCreation, bool lAnimated = true)
	{
		// With spacing 40 and index 2, the card starts at y -120 and rests at y -80, moving up one
		// slot.
		Vector3 lRestPosition = Vector3.up * lCardIndex * (float)(-m_Spacing);
		Vector3 lStartPosition = Vector3.up * (lCardIndex + 1) * (float)(-m_Spacing);
		lCard.SetPosition(lStartPosition);
		if (lCardIndex < m_VisibleLimit && !lCard.gameObject.activeInHierarchy)
		{
			lCard.gameObject.SetActive(true);
		}
		lCard.SetAlpha(1f);
		// Index 2 waits twice m_AnimDelayOffset, so lower cards follow the top one.
		float lDelay = (float)lCardIndex * m_AnimDelayOffset;
		if (lAnimated)
		{
			lCard.TweenPosition(lStartPosition, lRestPosition, lDelay, m_SlideCallback);
			return;
		}
		lCard.SetPosition(lRestPosition);
		// Without animation, the slide callback fires at once for every card placed.
		if (m_SlideCallback != null)
		{
			m_SlideCallback.Execute();
		}
	}

	public void PopTop()
	{
		TransitionCardOut(GetTopMission());
		m_Missions.RemoveAt(0);
		// Remaining cards shift up one index, and the new first card is marked as on top.
		for (int i = 0; i < m_Missions.Count; i++)
		{
			Mission lMission = m_Missions[i];
			Transform lCardTransform = transform.FindChild("Mission_" + lMission.m_Name);
			MissionCard component = lCardTransform.GetComponent<MissionCard>();
			UpdateCardPosition(component, i, lCreation: false);
			if (i == 0)
			{
				component.SetCardOnTop(lOnTop: true);
			}
		}
	}

	public void TransitionCardOut(Mission lMission)
	{
		Transform lCardTransform = transform.FindChild("Mission_" + m_Missions[0].m_Name);
		if (lCardTransform != null)
		{
			lCardTransform.GetComponent<MissionCard>().TransitionOut(m_TOAlphaDuration, m_TOPositionDuration, m_TOPosition);
		}
	}

	public Mission GetTopMission()
	{
		if (m_Missions == null || m_Missions.Count == 0)
		{
			return null;
		}
		return m_Missions[0];
	}

	public void PushNew(Mission lMission)
	{
		if (m_Missions == null)
		{
			m_Missions = new List<Mission>();
		}
		m_Missions.Add(lMission);
		// The new card takes the bottom slot and slides in from one spacing below it.
		MissionCard lCard = CreateTile(lMission, m_Missions.Count - 1);
		UpdateCardPosition(lCard, m_Missions.Count - 1, lCreation: true);
	}

	public void SetVisibleLimit(int lNewLimit)
	{
		// Only cards created or positioned after this call use the new limit.
		m_VisibleLimit = lNewLimit;
	}

	private void _OnSlideComplete()
	{
		if (this.OnCardSlideComplete != null)
		{
			this.OnCardSlideComplete();
		}
	}
}

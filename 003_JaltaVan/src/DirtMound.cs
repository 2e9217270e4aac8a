/*
 * When a dirt mound is broken, restarts a named UI panel, advances an achievement and adds one to
 * the dirt mission score. It listens to its BreakableObjectModel and subscribes to the collision
 * event only while the model is on the track, so a mound off the track does not react.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BreakableObjectModel))]
public class DirtMound : MonoBehaviour
{
	private BreakableObjectModel model;
	public string panelName;

	public void Awake()
	{
		model = gameObject.GetComponent<BreakableObjectModel>();
		model.OnAppliedToTrack += new Action<TrackObjectModel>(OnAppliedToTrack);
		model.OnRemovedFromTrack += new Action<TrackObjectModel>(OnRemovedFromTrack);
	}

	private void OnAppliedToTrack(TrackObjectModel pCaller)
	{
		model.breakableObjectCollision.OnBreakableCollision += new BreakableObjectCollision.BreakableCollision(OnBreakableCollision);
	}

	private void OnRemovedFromTrack(TrackObjectModel pCaller)
	{
		// Removal works with a new delegate, because delegates compare equal by target and method.
		model.breakableObjectCollision.OnBreakableCollision -= new BreakableObjectCollision.BreakableCollision(OnBreakableCollision);
	}

	private void OnBreakableCollision(BreakableObjectCollision pSender)
	{
		UIPanel panel = SingletonMonoBehaviour<UI>.Instance.GetPanel(panelName);

		// Deactivating and then reactivating re-runs the panel's disable and enable handling, even
		// if it is already showing.
		panel.gameObject.SetActive(false);
		panel.gameObject.SetActive(true);

		SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_BlindAmbition", "Rank{0}_BlindAmbition");
		SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_dirt, 1);
	}
}

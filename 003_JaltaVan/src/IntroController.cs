/*
 * Animates a pair of intro doors and scrolls a texture across door materials. Awake records each
 * door's starting rotation, which Reset and every per-frame angle build on. Animate starts or
 * stops playback. Update advances a capped timer and sets each door's Y angle from a shared curve,
 * playing a sound when the curve rises.
 */
using UnityEngine;
using System;

public class IntroController : MonoBehaviour
{	
	[Serializable]
	private class Door
	{
		public Transform Transform;
		public float MinRotation;
		public float MaxRotation;
		public float Direction;
		public float TimeOffset;
		[NonSerialized]
        public Vector3 InitialRotation;

        public void Initialise()
        {
            InitialRotation = Transform.localRotation.eulerAngles;
        }

        public void Reset()
        {
            Transform.localRotation = Quaternion.Euler(InitialRotation);
        }
    }

    [SerializeField] private Door[] m_Doors = new Door[2];
    [SerializeField] private AnimationCurve m_RotationAnimation;
    [SerializeField] private float MaxDeltaTime = 0.3f;	
	[SerializeField] private Material[] m_DoorMaterials;
    [SerializeField] private AnimationCurve m_DoorMaterialProgressCurve;
    [SerializeField] private AudioPoolRandomClip m_SfxClips = null;
    private float m_Time = 0.0f;
	private float m_SfxLastPlayTime = 0.0f;	
	private bool m_Animate;
	private float lastDoorAnim;

	public void Awake()
	{		
		m_Doors [0].Initialise ();
		m_Doors [1].Initialise ();
	}

	public void Animate(bool lEnabled)
	{
		m_Animate = lEnabled;
		if (m_Animate)
		{
			lastDoorAnim = 0;
			// A play time far in the past lets the first rise play a sound at once, because the
			// 0.5 second gap is already met.
			m_SfxLastPlayTime = -1000.0f;
		}
		else
		{
			for (int i = 0; i < m_Doors.Length; ++i)
			{
				m_Doors[i].Reset();
			}
		}
	}
	
	public void SetDoorMaterialProgress(float lProgress)
	{
        float x = m_DoorMaterialProgressCurve.Evaluate(lProgress);

        // Zero progress forces zero, whatever the curve's start value, so every material shows its
        // full offset of 1.
        if (lProgress == 0.0f)
        {
            x = 0.0f;
        }

		for (int i = 0; i < m_DoorMaterials.Length; ++i)
		{
			float sectionSize = 1.0f / m_DoorMaterials.Length;
			// With 2 materials each section is 0.5 wide. x = 0.75 gives material 0 a value of 1.5,
			// clamped to 1 (offset 0), and material 1 a value of 0.5 (offset 0.5), so the
			// materials fill one after another.
			float doorProgress = (x - (i * sectionSize)) / sectionSize;
			m_DoorMaterials [i].mainTextureOffset = new Vector2 ( 1.0f - Mathf.Clamp01( doorProgress ), 0.0f);
		}
	}
	
	void Update ()
	{
		if (m_Animate)
		{
			// Capping the step stops one long frame from jumping the doors far along the curve.
			m_Time += Mathf.Min(MaxDeltaTime, Time.deltaTime);
	
			for (int i = 0; i < m_Doors.Length; ++i)
			{	
				Door door = m_Doors[i];
				float progress = m_RotationAnimation.Evaluate(m_Time + door.TimeOffset);

				// lastDoorAnim is shared by all doors, so each value is compared with the one read
				// just before it. Sounds are spaced at least 0.5 real-time seconds apart.
				if (progress > lastDoorAnim && Time.realtimeSinceStartup - m_SfxLastPlayTime > 0.5f)
				{
					m_SfxClips.PlayClip(null);
					m_SfxLastPlayTime = Time.realtimeSinceStartup;
				}
				lastDoorAnim = progress;

				float angle = door.InitialRotation.y + Mathf.Lerp(door.MinRotation, door.MaxRotation, progress) * door.Direction;
				door.Transform.localRotation = Quaternion.Euler(door.InitialRotation.x,angle,door.InitialRotation.z );
			}
		}
	}
}

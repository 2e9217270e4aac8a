/*
 * Shows spinning, wobbling stars at the character's head bone, with a one-second grow-in and a
 * one-second fade-out. StartDizzy enters In, and LateUpdate counts m_TransistionTime down, scaling
 * the stars from 0 to 1 before switching to Dizzy. StopDizzy enters Out, where the material's
 * alpha follows the remaining time until ResetDizzy hides the stars. Start caches the material and
 * resets, so it must run before StartDizzy or StopDizzy is called.
 */
using UnityEngine;

public class DizzyStars : MonoBehaviour
{

    public float m_WobbleOffset = 90f;
    public float m_WobbleScale = 10f;
    public float m_WobbleSpeed = 128f;
    public float m_RotationSpeed = 1f;
    public Transform m_Stars;
    public AnimationCurve m_Wobble;
    [SerializeField]
    private eDizzyState m_DizzyState = eDizzyState.None;
    private float m_TransistionTime = 0f;
    private Vector3 m_Rotation = Vector3.zero;
    private Material m_Material;

    private void Start()
    {
        // Renderer.material gives this renderer its own material instance, so the alpha changes
        // affect only these stars.
        m_Material = m_Stars.GetComponent<Renderer>().material;
        ResetDizzy();
    }

    private void LateUpdate()
    {
        if (m_TransistionTime > 0)
        {
            // The timer can drop below zero, and each state checks for <= 0 to finish.
            m_TransistionTime -= Time.deltaTime;
        }

        switch (m_DizzyState)
        {
            case eDizzyState.In:
                UpdateRotatiuon();
                // Scale is 1 minus the remaining time; with 0.25 s left the stars are at 0.75
                // scale.
                m_Stars.localScale = Vector3.one * (1 - m_TransistionTime);
                if (m_TransistionTime <= 0)
                {
                    m_Stars.localScale = Vector3.one;
                    m_DizzyState = eDizzyState.Dizzy;
                }
                break;

            case eDizzyState.Dizzy:
                UpdateRotatiuon();
                break;

            case eDizzyState.Out:
                UpdateRotatiuon();
                Color color = m_Material.color;
                // Alpha equals the remaining time and falls from 1 to 0 over one second.
                color.a = m_TransistionTime;
                m_Material.color = color;
                if (m_TransistionTime <= 0)
                {
                    ResetDizzy();
                }
                break;
        }
    }

    private void UpdateRotatiuon()
    {
        // Follows the head bone each frame, which requires a HugoController instance whose
        // character handler is set.
        transform.position = SingletonMonoBehaviour<HugoController>.Instance.m_CharacterHandler.HeadBoneTransform.position;
        transform.rotation = SingletonMonoBehaviour<HugoController>.Instance.m_CharacterHandler.HeadBoneTransform.rotation;

        // Tilt is offset plus the curve value times the scale; with the defaults, a curve value of
        // 0.5 gives 95 degrees. The y angle grows steadily with time for the spin.
        m_Rotation.x = m_WobbleOffset + m_Wobble.Evaluate(Time.timeSinceLevelLoad * m_WobbleSpeed) * m_WobbleScale;
        m_Rotation.y = Time.timeSinceLevelLoad * m_RotationSpeed;

        m_Stars.localRotation = Quaternion.Euler(m_Rotation);
    }

    public void StartDizzy()
    {
        m_DizzyState = eDizzyState.In;
        m_TransistionTime = 1f;

        m_Stars.localScale = Vector3.zero;
        m_Material.color = Color.white;
        m_Stars.gameObject.SetActive(true);
    }

    public void StopDizzy()
    {
        m_DizzyState = eDizzyState.Out;
        m_TransistionTime = 1f;
    }

    public void ResetDizzy()
    {
        m_Stars.gameObject.SetActive(false);
        // A negative value stops the countdown in LateUpdate.
        m_TransistionTime = -1;
        m_Material.color = Color.white;
        m_DizzyState = eDizzyState.None;
    }

    private enum eDizzyState
    {
        None,
        In,
        Dizzy,
        Out,
    }
}

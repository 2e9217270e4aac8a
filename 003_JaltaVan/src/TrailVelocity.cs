/*
 * Keeps a particle trail in step with the game state on each LateUpdate. In Endless it can follow
 * the trolley and set the particle start speed from the player's velocity plus m_Offset. In Intro
 * it holds the world rotation at identity. In MainMenu it can copy the trolley's position and
 * rotation, and it uses m_Offset alone as the speed.
 */
using UnityEngine;

public class TrailVelocity : MonoBehaviour
{
    public bool                     m_Parient = false;
    public bool                     m_UpdateVelocity = false;
    public float                    m_Offset = 0;

    private ParticleSystem          m_ParticleSystem;
    private Transform               m_Transform;
    private TrolleyGame             m_TrollyHandler;

    private void Awake()
    {
        m_Transform = GetComponent<Transform>();
        m_Transform.rotation = Quaternion.identity;
        m_ParticleSystem = GetComponent<ParticleSystem>();

        // The trolley handler is read only once here, so a handler replaced later is not followed.
        m_TrollyHandler = TrolleyManager.Instance.TrolleyHandler;
    }

    private void LateUpdate()
    {
        switch(GameController.Instance.state)
        {
            case GameController.State.Endless:
            {
                if (m_Parient)
                    m_Transform.position = m_TrollyHandler.transform.position;

                // For example, a velocity of 20 and an m_Offset of -2 give a start speed of 18.
                if (m_UpdateVelocity)
                    m_ParticleSystem.startSpeed = HugoController.Instance.CurrentVelocity + m_Offset;
                break;
            }
            case GameController.State.Intro:
            {
                m_Transform.rotation = Quaternion.identity;
                break;
            }
            case GameController.State.MainMenu:
            {
                if (m_Parient && m_TrollyHandler != null)
                {
                    m_Transform.rotation = m_TrollyHandler.transform.rotation;
                    m_Transform.position = m_TrollyHandler.transform.position;
                }

                if (m_UpdateVelocity)
                    m_ParticleSystem.startSpeed = m_Offset;

                break;
            }
        }
        
    }
}

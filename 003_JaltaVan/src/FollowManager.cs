/*
 * Keeps the objects that trail the runner (each a FollowGameObject) in step with him. When the
 * runner is placed somewhere new rather than running there, ResetMovement puts every follower
 * straight back at its place behind him instead of letting it swing across the gap.
 */
using UnityEngine;

public class FollowManager : SingletonMonoBehaviour<FollowManager>
{
    [SerializeField]
    private FollowGameObject[] m_Followers = new FollowGameObject[0];

    public void ResetMovement()
    {
        for (int i = 0; i < m_Followers.Length; ++i)
        {
            if (m_Followers[i] != null)
            {
                m_Followers[i].SetInitialPositionAndOrientation();
            }
        }
    }
}

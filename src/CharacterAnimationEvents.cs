/*
 * Handlers that nothing in this class calls, so they are reached by name. Two of them swap which
 * of the ball and skeleton objects is visible, and two pass a freeze or transition-finished signal
 * to the Team singleton.
 */
using UnityEngine;

public class CharacterAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private GameObject m_ballObject;

    [SerializeField]
    private GameObject m_skeletonObject;

    [SerializeField]
    private GameObject m_faceObject;

    private void SwitchToBall()
    {
        m_ballObject.SetActive(true);
        m_skeletonObject.SetActive(false);

        // The face object is optional. It is toggled only when it has been assigned in the
        // inspector.
        if (m_faceObject != null)
        {
            m_faceObject.SetActive(false);
        }
    }

    private void SwitchToSkeleton()
    {
        m_ballObject.SetActive(false);
        m_skeletonObject.SetActive(true);

        if (m_faceObject != null)
        {
            m_faceObject.SetActive(true);
        }
    }

    private void FreezeFrame()
    {
        MonoSingleton<SonicDash.Player.Team>.Instance.FreezeGame();
    }

    private void FinishedTransitionAnim()
    {
        MonoSingleton<SonicDash.Player.Team>.Instance.FinishedTransitionAnim();
    }
}

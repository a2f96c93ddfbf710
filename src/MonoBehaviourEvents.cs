using UnityEngine;
using UnityEngine.Events;
/// <summary>
/// Requires a GameObject to have a MonoBehaviour component. We can attach this
/// component to a gameobject when we need to trigger events that are typically
/// not exposed in arbitrary MonoBehaviours.
/// (i.e. - OnEnable(), OnDisable(), OnDestroy(), ...)
/// </summary>
public class MonoBehaviourEvents : MonoBehaviour
{
    [SerializeField] private UnityEvent m_onEnable = new UnityEvent();
    [SerializeField] private UnityEvent m_onDisable = new UnityEvent();

    /// <summary>
    /// Runs on every enable, including the first activation, not just once.
    /// </summary>
    protected void OnEnable()
    {
        m_onEnable.Invoke();
    }

    protected void OnDisable()
    {
        m_onDisable.Invoke();
    }
}

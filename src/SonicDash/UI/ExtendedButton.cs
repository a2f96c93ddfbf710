/*
 * A Button that also fires m_pointerDown as soon as it is pressed, after the base handling, rather
 * than waiting for the click that Button raises on release.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;


namespace SonicDash.UI
{
    public class ExtendedButton : Button
    {
        #region Public Entries
	    [SerializeField]
	    public UnityEvent m_pointerDown = new UnityEvent();
	    #endregion
	
	    public override void OnPointerDown(PointerEventData eventData)
	    {
		    base.OnPointerDown(eventData);
		    if(m_pointerDown != null)
		    {
			    m_pointerDown.Invoke();
		    }
	    }
    }
}

using UnityEngine;

public class InputController : MonoBehaviour 
{
    #region Unity Components
    [SerializeField]
    private float m_doubleTapTimeLimit = 0.5f;
    #endregion

	// Use this for initialization
	void Start () 
	{	
        // Pushes the inspector value to the gesture monitor once at startup; later inspector edits
        // are ignored.
        SimpleGestureMonitor.Instance.DoubleTapTimeLimit = m_doubleTapTimeLimit;
	}
	
	// Update is called once per frame
	void Update () 
	{
        // The gesture monitor has no update of its own and depends on this call each frame.
        SimpleGestureMonitor.Instance.Update();
	}
}

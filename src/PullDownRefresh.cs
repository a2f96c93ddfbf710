/*
 * Turns a held pull-down on a ScrollRect into a refresh event. While a drag is active, Update adds
 * frame time whenever the content's anchored y is below -m_dragDistance. Ending the drag after
 * more than m_refreshTime of such time invokes m_onRefresh and resets the timer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent(typeof(ScrollRect))]
public class PullDownRefresh : MonoBehaviour, IDragHandler, IEndDragHandler
{
	[SerializeField] protected float m_refreshTime = 0.2f;
	[SerializeField] protected float m_dragDistance = 100.0f;
	[SerializeField] private UnityEvent m_onRefresh;

	private ScrollRect m_scrollRect;
	private RectTransform m_target;
	private float m_timer;
	private bool m_dragging;

	void Start()
	{
		m_scrollRect = GetComponent<ScrollRect>();
		m_target = m_scrollRect.content.GetComponent<RectTransform>();
		m_timer = 0.0f;
		m_dragging = false;
	}

	void Update()
	{
		if(m_dragging && (m_target != null))
		{
			if(m_target.anchoredPosition.y < -m_dragDistance)
			{
				m_timer += Time.deltaTime;
			}
		}
	}

	public void OnDrag(PointerEventData data)
	{
		m_dragging = true;
		// OnDrag fires as the pointer moves, so each move restarts the count and only time held
		// still past the threshold is counted.
		m_timer = 0.0f;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		m_dragging = false;

		if(m_timer > m_refreshTime)
		{
			m_onRefresh.Invoke();
			m_timer = 0.0f;
		}
	}
}

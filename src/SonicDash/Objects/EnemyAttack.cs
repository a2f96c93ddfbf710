/*
 * Runs a timed enemy attack. Spawn shows the attack's visual object and starts a countdown from
 * the configured duration, and Update hides both this object and the visual once the countdown
 * drops below zero. Kill hides only the visual.
 */
using SonicDash.Utils;
using UnityEngine;


namespace SonicDash.Objects
{

public class EnemyAttack : MonoBehaviour, Visitable
{
    [SerializeField]
    private float m_attackPreLoadTime = 0.0f;

    public float PreLoadTime { get { return m_attackPreLoadTime; } }

    [SerializeField] private GameObject m_attackRepresentation = null;

    /// <summary>
    /// Starts at zero, so if Update runs before Spawn, the first frame drives it negative and
    /// deactivates the object.
    /// </summary>
    private float m_timer = 0.0f;
    [SerializeField] private float m_attackDuration = float.MaxValue;

	public void Accept( Visitor vistior )
	{
		vistior.Visit<EnemyAttack>( this );
	}

	public void Spawn()
	{
		m_attackRepresentation.SetActive(true);

		m_timer = m_attackDuration;
	}

	public void Kill()
	{
		m_attackRepresentation.SetActive(false);
	}

	public void Clear()
	{
	}

	void Update()
	{
		m_timer -= Time.deltaTime;
		if( m_timer < 0.0f )
		{
			gameObject.SetActive( false );
			m_attackRepresentation.SetActive( false );
		}
    }
}

}

/*
 * Holds the data for one ring as a value type, plus the hit test that collects it. Only offset, up
 * and type are serialized; the constructor sets position and the active state, and stores the
 * offset relative to the streak start. CheckCollection tests a step of player movement against the
 * ring, applies the effects for gold and blue rings, and clears the active flag. Because Ring is a
 * struct, a caller must write a changed copy back for Active or other changes to last.
 */
using UnityEngine;

using SonicDash.Gameplay;
using SonicDash.Player;

namespace SonicDash.Rings
{

[System.Serializable]
public struct Ring
{
    public enum Type
    {
        Gold,
        Green,
        Pink,
        Blue
    }

    /// <summary>
    /// Computed once from the enum; 4 with the values listed above.
    /// </summary>
    public static readonly int TypeLength = System.Enum.GetValues( typeof( Ring.Type ) ).Length;

    [System.Flags]
    private enum State
    {
        Active = 1 << 0
    }

    [System.NonSerialized] private Vector3 m_position;
    [System.NonSerialized] private State m_state;
    [SerializeField] private Vector3 m_offset;
    [SerializeField] private Vector3 m_up;
    [SerializeField] private Type m_type;

    /// <summary>
    /// These fields are not serialized, so a deserialized or default ring has them at false or
    /// zero; only the constructor sets m_attractionTime to 1.
    /// </summary>
    private bool m_magnetized;
    private Vector3 m_originalPosition;
    private float m_timeMoving;
    private float m_attractionTime;

    public Ring( Type type, Vector3 position, Vector3 up, Vector3 streakStart )
    {
        m_type = type;
        m_position = position;
        m_up = up;
        m_state = State.Active;
        // Example: a ring at (2,1,10) in a streak starting at (2,1,4) gets offset (0,0,6).
        m_offset = position - streakStart;
        m_magnetized = false;
        m_originalPosition = position;
        m_timeMoving = 0.0f;
        m_attractionTime = 1.0f;
    }

    public Vector3 Position
    {
        get { return m_position; }
        set { m_position = value; }
    }

    public bool Magnetized
    {
        get { return m_magnetized; }
        set { m_magnetized = value; }
    }

    public Vector3 OriginalPosition
    {
        get { return m_originalPosition; }
        set { m_originalPosition = value; }
    }

    public float TimeMoving
    {
        get { return m_timeMoving; }
        set { m_timeMoving = value; }
    }

    public float AttractionTimeReciprocal
    {
        get { return m_attractionTime; }
        set { m_attractionTime = value; }
    }

    public Vector3 Up
    {
        get { return m_up; }
    }

    public Vector3 Offset
    {
        get { return m_offset; }
    }

    public Type RingType
    {
        get { return m_type; }
    }

    public bool Active
    {
        get { return (m_state & State.Active) != 0; }
        set
        {
            if( value )
                m_state |= State.Active;
            else
                m_state &= ~State.Active;
        }
    }

    public bool CheckCollection( Vector3 previousPosition, Vector3 currentPosition )
	{
        // Both endpoints are lifted along the ring's up vector by Settings.Offset before testing.
        Vector3 previousPos = previousPosition + (m_up * Settings.Offset);
        Vector3 currentPos = currentPosition + (m_up * Settings.Offset);

		Vector3 previousPosToRing = (m_position - previousPos);
		Vector3 currentPosToRing = (m_position - currentPos);

		float minDistanceAllowed = 0.9f;

		// A dot product of zero or less puts the ring inside the sphere whose diameter is the
		// movement step, so a fast step that passes the ring still collects it. Example: previous
		// (0,0,0), current (0,0,2), ring (0,0,1) give vectors (0,0,1) and (0,0,-1), dot -1,
		// collected. Otherwise the ring must lie within 0.9 of the current point, compared squared
		// against 0.81.
		float dot = Vector3.Dot(previousPosToRing, currentPosToRing);
		if((dot <= 0.0f) || ((currentPos - m_position).sqrMagnitude <= minDistanceAllowed*minDistanceAllowed))
		{
            // Green and pink rings trigger no effects here, but they are still deactivated and
            // reported as collected.
            if (m_type == Type.Gold)
            {
                Audio.RingCollected();

                Scoring.Instance.AddScore(Scoring.ScoreCriteria.RingsCollected, 1);
            
                if (m_magnetized == true)
                {
                    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsCollectedWithMagnet, 1);
                }
                Team.Instance.CurrentCharacter.AnimationController.RingCollected();
            }
            else if (m_type == Type.Blue)
			{
                Audio.OrbCollected();

                Scoring.Instance.AddScore(Scoring.ScoreCriteria.OrbsCollected, 1);
                Team.Instance.CurrentCharacter.AnimationController.OrbCollected();

                Dashing.Instance.IncreaseCharge(Team.Instance.CurrentCharacter.DashingChargePerRing);
			}

            // CheckCollection never reads Active itself, so skipping inactive rings is up to the
            // caller.
            m_state &= ~State.Active;

			return true;
		}

		return false;
	}
}

}

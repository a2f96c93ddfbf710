/*
 * Extends TrackPlaceable with the object it was spawned from, its track section and a FixedUp bit
 * flag. OnSpawned records source and section and clears all flags, so each spawn starts with
 * FixedUp false.
 */
using SonicDash.Objects;
using UnityEngine;


namespace SonicDash.Track
{

public class TrackObject : TrackPlaceable
{
	public GameObject Source { get; private set; }
	public TrackSection Section { get; private set; }

	[System.Flags]
	private enum Flags
	{
		FixedUp = 1 << 0
	}

	private Flags m_flags;

	public bool FixedUp
	{
		get { return (m_flags & Flags.FixedUp) != 0; }
		set
		{
			if (value) 
				m_flags |= Flags.FixedUp;
			else
				m_flags &= ~Flags.FixedUp;
		}
	}

	public void OnSpawned(GameObject source, TrackSection section)
	{
		Source = source;
		m_flags = 0;
		Section = section;
	}
}

}

/*
 * Keeps a particle object aligned with the owning character's progress along the track. Each frame
 * it takes the enerbeam runner's position, or the middle-lane position on the regular track, then
 * zeroes x and y and clears rotation.
 */
using SonicDash.Player;
using UnityEngine;

public class ParticleSplineTracker : MonoBehaviour
{
	private Character m_character;

	private void Start()
	{
		m_character = base.gameObject.GetComponentInParent<Character>();
	}

	private void Update()
	{
		if (m_character != null)
		{
			Vector3 position = base.transform.position;
			if (m_character.isOnEnerbeam())
			{
				if (m_character.EnerbeamController.Runner != null)
				{
					position = m_character.EnerbeamController.Runner.m_position;
				}
			}
			else if (m_character.TrackRunner != null)
			{
				m_character.TrackRunner.GetLanePosition(SonicDash.Track.TrackPiece.Lane.Middle, out position, out var _);
			}
			// Only z is kept, so the effect follows forward progress while staying on the world x
			// = 0, y = 0 line.
			position.y = 0f;
			position.x = 0f;
			base.transform.position = position;
			base.transform.rotation = Quaternion.identity;
		}
	}
}

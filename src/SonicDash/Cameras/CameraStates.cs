namespace SonicDash.Cameras
{
	// The camera's states in a run. Values are bit indices for CameraTransition's source mask.
	public enum CameraStates
	{
		Following,
		Dashing,
		EnerBeamFollowing,
		IntroCutscene
	}
}

namespace SonicDash.Player.Components
{
    /// <summary>
    /// The way a lane change goes, as the runner reports it.
    /// </summary>
    public static class CharacterChangeLane
    {
        public enum ChangeLaneDirection
        {
            Left,
            Right
        }
    }
}

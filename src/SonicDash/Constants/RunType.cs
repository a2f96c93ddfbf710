namespace SonicDash.Constants
{
    /// <summary>
    /// The kind of run the player chose to start.
    /// </summary>
    public enum RunType
    {
        FreeRun,
        Mission,
        Event
    }
}

/*
 * Returns true only when no dialog page is open, no FTUE is active and no run is in progress.
 */
using SonicDash.FTUE;
using SonicDash.UI;

public class CanForceMenuChange
{
    public static bool ShouldChangeMenu()
    {
        bool retVal = true;

        retVal &= DialogSystem.Instance.CurrentPage == null;
        retVal &= !FTUEManager.Instance.IsFTUEActive();
        retVal &= !GameFlow.Instance.RunInProgress;

        return retVal;
    }
}

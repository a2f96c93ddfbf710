using UnityEngine;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// Logs which team slot the player picked at a team swap.
    /// </summary>
    public static class TeamSwapInformation
    {
        public static void SelectedSlot(int lane)
        {
            Debug.Log("Team swap: slot " + lane + " selected");
        }
    }
}

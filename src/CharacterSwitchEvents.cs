/*
 * Freezes the game through the player team when the next zone starts loading.
 */
using UnityEngine;

public class CharacterSwitchEvents : MonoBehaviour {

    public void StartLoadingNextZone()
    {
        SonicDash.Player.Team.Instance.FreezeGame();
    }
}

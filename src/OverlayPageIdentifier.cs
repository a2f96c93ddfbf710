/// <summary>
/// Identifiers of the overlay pages (OverlaySystem). Each value is HLCRC32.GenerateInt of its name: the
/// GuiPageRegistry key of the page whose Identifier is that name. None and Unknown (0) are the unset value.
/// </summary>
public enum OverlayPageIdentifier
{
    None = 0,
    Unknown = 0,
    combo = 1321455541,
    event_pop_up = 1651962317,
    ftue_text_box = 313524736,
    gesture_down = 164953357,
    gesture_left = 1867287134,
    gesture_right = -1452858259,
    gesture_up = -1293249586,
    info = 880201384,
    ingame_combo_protected = -1446766310,
    ingame_countdown = 1816482294,
    ingame_dashchargedprompt = -2054923439,
    ingame_floating_score = 650394113,
    ingame_freerevive = -17086329,
    ingame_mission = -2035651645,
    ingame_ringsbanked = -663264136,
    ingame_spriteBehaviour_addBankedRings = -467130283,
    ingame_spritebehaviourcommon = 429337886,
    ingame_switch = -1042972191,
    ingameHUD = 71337118,
    knuckle_slam = -24536657,
    menu_hud = -968074571,
    purchase_blocker = -895194281,
    rewind_prompt = -1500929070,
    sprite_ingame_feedback = 464349889,
}

/// <summary>
/// Identifiers of the overlay pages (OverlaySystem). Each value is HLCRC32.GenerateInt of its name: the
/// GuiPageRegistry key of the page whose Identifier is that name. None and Unknown (0) are the unset value.
/// </summary>
public enum OverlayPageIdentifier
{
    None = 0,
    Unknown = 0,
    combo = -1181283067,
    event_pop_up = 11847585,
    ftue_text_box = 373239160,
    gesture_down = 1562876697,
    gesture_left = 1002433610,
    gesture_right = -2004409410,
    gesture_up = -2126985199,
    info = 48440092,
    ingame_combo_protected = -708950617,
    ingame_countdown = 1472884216,
    ingame_dashchargedprompt = 15283603,
    ingame_floating_score = 86685562,
    ingame_freerevive = 571918964,
    ingame_mission = -1795918936,
    ingame_ringsbanked = -948893036,
    ingame_spriteBehaviour_addBankedRings = -727782116,
    ingame_spritebehaviourcommon = -57777592,
    ingame_switch = 673495704,
    ingameHUD = -702162693,
    knuckle_slam = -1434779717,
    menu_hud = -1605539385,
    purchase_blocker = 1191196383,
    rewind_prompt = 1333303467,
    sprite_ingame_feedback = -1434732785,
}

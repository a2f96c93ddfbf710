/// <summary>
/// Identifiers of the menu pages (MenuSystem). Each value is HLCRC32.GenerateInt of its name: the
/// GuiPageRegistry key of the page whose Identifier is that name. None (0) is the unset value.
/// </summary>
public enum MenuPageIdentifier
{
    None = 0,
    events = 1551920947,
    Events_Info = 350517054,
    landing = 796970992,
    mission_prize = 524365008,
    pause = -550391902,
    settings = -594951306,
    sprite_drop = -204539229,
}

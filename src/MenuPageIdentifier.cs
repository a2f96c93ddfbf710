/// <summary>
/// Identifiers of the menu pages (MenuSystem). Each value is HLCRC32.GenerateInt of its name: the
/// GuiPageRegistry key of the page whose Identifier is that name. None (0) is the unset value.
/// </summary>
public enum MenuPageIdentifier
{
    None = 0,
    events = -1401378635,
    Events_Info = 2122902075,
    landing = 281358826,
    mission_prize = 1050749699,
    pause = 677735698,
    settings = 448421690,
    sprite_drop = -1089714353,
}

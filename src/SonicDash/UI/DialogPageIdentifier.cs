namespace SonicDash.UI
{
    /// <summary>
    /// Identifiers of the dialog pages (DialogSystem). Each value is HLCRC32.GenerateInt of its name: the
    /// GuiPageRegistry key of the page whose Identifier is that name. None (0) is the unset value.
    /// </summary>
    public enum DialogPageIdentifier
    {
        None = 0,
        character_unpurchased = 536317530,
        currency_shortfall = -1173729250,
        daily_login_bonus = -1303276530,
        general_information = 1375566732,
        inbox_message = 2088159615,
        purchaseconfirmation = -1832761404,
        revive = 350899939,
        sprite_drop_dialog = 29453334,
        sprite_evolve_results = -824168899,
        sprite_inventory_popups = -2120094178,
        tickets = -1413914101,
        ticketsconfirm = -767986960,
        upgrade_confirm = -1921885090,
        vip_main = -1044253164,
    }
}

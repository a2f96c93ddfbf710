namespace SonicDash.UI
{
    /// <summary>
    /// Identifiers of the dialog pages (DialogSystem). Each value is HLCRC32.GenerateInt of its name: the
    /// GuiPageRegistry key of the page whose Identifier is that name. None (0) is the unset value.
    /// </summary>
    public enum DialogPageIdentifier
    {
        None = 0,
        character_unpurchased = -1421745295,
        currency_shortfall = -228530470,
        daily_login_bonus = -138590236,
        general_information = 1753178996,
        inbox_message = -1555256884,
        purchaseconfirmation = -1450322737,
        revive = -468547227,
        sprite_drop_dialog = -780518554,
        sprite_evolve_results = 332710950,
        sprite_inventory_popups = 1178783216,
        tickets = -1795384303,
        ticketsconfirm = 957417677,
        upgrade_confirm = 401177259,
        vip_main = -969718436,
    }
}

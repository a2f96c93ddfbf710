namespace SonicDash.UI
{
    /// <summary>
    /// The kinds of GUI page; GuiList indexes its scene paths by this order.
    /// </summary>
    public enum PageType
    {
        Menu,
        Dialog,
        Overlay
    }
}

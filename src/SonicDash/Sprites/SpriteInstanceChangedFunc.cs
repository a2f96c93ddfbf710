namespace SonicDash.Sprites
{
    /// <summary>
    /// Called when a sprite instance changes (upgrade, evolve), so its owner can save it.
    /// </summary>
    public delegate void SpriteInstanceChangedFunc(PlayerStateWriter writer);
}

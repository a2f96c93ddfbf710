/*
 * Sprite type enum and shared sprite constants; inventory slot lookups loop over MaxLoadedSprites
 * equipped slots.
 */
namespace SonicDash.Constants
{
    public class SpriteDefines
    {
        public enum SpriteType
        {
            /// <summary>
            /// None lies outside the stored sprite types; one teen evolve recipe ingredient uses
            /// it.
            /// </summary>
            None = -1,
            Durable = 0,
            Consumable
        };

        // ---Constants---
        public const int MaxLoadedSprites = 3;
        public const string SpriteRootTag = "SpriteRoot";
        public const string SpriteDatabaseTag = "SpriteDatabase";
        public const string SpritePacksTag = "SpritePacks";
    }
}

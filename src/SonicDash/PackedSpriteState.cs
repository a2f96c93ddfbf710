/*
 * Pairs a sprite definition with one int of packed data, as a struct tagged PlayerStateStruct.
 */
using SonicDash.Constants;
using SonicDash.Player;
using SonicDash.Sprites;

namespace SonicDash
{
    [PlayerStateStruct]
    public struct PackedSpriteState
    {
        public SonicDash.Sprites.SpriteDefinition Sprite { get; set; }
        public int PackedData { get; set; }
    }
}

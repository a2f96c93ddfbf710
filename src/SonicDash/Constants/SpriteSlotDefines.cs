namespace SonicDash.Constants
{
    public class SpriteSlotDefines
    {
        /// <summary>
        /// The sprite slots taken into a run, as indices into PlayerState.SpriteSlots.
        /// </summary>
        public enum RunSpriteSlot
        {
            Slot0,
            Slot1,
            Slot2
        }
    }
}

/*
 * Runs the splash menu: its buttons start a free run, start a mission or open the daily login
 * bonus. The page also fills three character slots and three sprite slots from saved player state.
 * Start creates the empty slot lists and registers for PlayerStateLoadComplete, whose handler
 * collects the slot components and applies saved characters. Show then fills any still-empty
 * character slot with a loader default and applies saved sprites, so it needs the load event to
 * have put at least three entries in each list.
 */
namespace SonicDash.UI.Content
{
    using Lorsalio;
    using Lorsalio.Localisation;
    using SonicDash.FTUE;
    using System.Collections.Generic;
    using UnityEngine;

    public class SplashPage : MenuPage
    {
        List<CharacterSlotSpecificContent> m_characterSlots;
        List<SpriteSlotImageSelector> m_spriteSlots;

        public void StartGame()
        {
            MonoSingleton<GameFlow>.Instance.GameStartSelected(Constants.RunType.FreeRun);
        }

        public void StartMission()
        {
            MonoSingleton<GameFlow>.Instance.GameStartSelected(Constants.RunType.Mission);
        }

        public void ShowDailyLoginBonus()
        {
            MonoSingleton<Player.DailyLoginBonusManager>.Instance.ShowDailyLoginBonusScreen();
        }

        #region CONTROL INITIALISATION
        public override void Show()
        {
            base.Show();

            // The loader is set to its defaults before empty slots ask it for characters below.
            Player.CharacterLoader.Instance.SetupDefault();

            // Fill out empty slots with the default characters
            if (m_characterSlots[0].GetCharacter() == Constants.CharacterDefines.Type.None)
            {
                m_characterSlots[0].SetCharacter(Player.CharacterLoader.Instance.GetCharacterToLoad(0));
            }

            if (m_characterSlots[1].GetCharacter() == Constants.CharacterDefines.Type.None)
            {
                m_characterSlots[1].SetCharacter(Player.CharacterLoader.Instance.GetCharacterToLoad(1));
            }

            if (m_characterSlots[2].GetCharacter() == Constants.CharacterDefines.Type.None)
            {
                m_characterSlots[2].SetCharacter(Player.CharacterLoader.Instance.GetCharacterToLoad(2));
            }

            SetupSpriteSlots();

            Ads.ShowCrossPromo();
        }

        protected override void Start()
        {
            base.Start();

            m_characterSlots = new List<CharacterSlotSpecificContent>(3);
            m_spriteSlots = new List<SpriteSlotImageSelector>(3);

            HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
        }

        void Event_PlayerStateLoadComplete(PlayerState state)
        {
            // The Count checks collect components only once, even if the event fires again; the
            // character setup at the end runs every time.
            if (m_characterSlots.Count == 0)
            {
                m_characterSlots.AddRange(GetComponentsInChildren<CharacterSlotSpecificContent>(true));
            }

            if (m_spriteSlots.Count == 0)
            {
                m_spriteSlots.AddRange(GetComponentsInChildren<SpriteSlotImageSelector>(true));

                /* 
                 * First sprite slot is for FTUE only and should not be found by the original GetComponentsInChildren call 
                 * instead individual checks using FindIndex are performed to eliminate.
                 */

                int index = 0;

                // Each search resumes at the index of the last removal, because RemoveAt shifts
                // the next item into it, and FindIndex returns -1 once no slot with an FTUEHelper
                // remains. With helpers at 0 and 2 of four slots, 0 is removed, the old 2 is found
                // at 1 and removed, then -1 ends the loop.
                while (index != -1)
                {
                    index = m_spriteSlots.FindIndex(index, imageSelector => imageSelector.gameObject.GetComponent<FTUEHelper>() != null);
                    if (index >= 0)
                    {
                        m_spriteSlots.RemoveAt(index);
                    }
                }
            }

            // Components and saved slot numbers are offset: component 0 shows saved slot 1,
            // component 1 shows slot 2, and component 2 shows slot 0.
            SetupCharacter(m_characterSlots[0], 1);
            SetupCharacter(m_characterSlots[1], 2);
            SetupCharacter(m_characterSlots[2], 0);    
        }

        void SetupSpriteSlots()
        {
            SetupSprite(m_spriteSlots[0], m_spriteSlots[0].Slot);
            SetupSprite(m_spriteSlots[1], m_spriteSlots[1].Slot);
            SetupSprite(m_spriteSlots[2], m_spriteSlots[2].Slot);
        }

        void SetupCharacter(CharacterSlotSpecificContent characterSlot, int slotNum)
        {
            Constants.CharacterDefines.Type character = PlayerState.Instance.GetCharacterSlot(slotNum);

            // An empty saved slot leaves the component as it is, and Show later fills it with a
            // default.
            if (character != Constants.CharacterDefines.Type.None)
            {
                characterSlot.SetCharacter(character);

                // We must flag that the character we have used for this slot is in-use so we don't load it twice.
                Player.CharacterLoader.Instance.SetCharacterToLoad(character, slotNum);
            }
        }

        void SetupSprite(SpriteSlotImageSelector spriteSlot, int slotNum)
        {
            int indexSpriteInInventory = PlayerState.Instance.GetSpriteInventoryIndexInSlot(slotNum);

            Sprites.SpriteInstance spriteInstance = Inventory.SpriteInventory.Instance.GetSprite(indexSpriteInInventory);

            // If the inventory returns no sprite for the saved index, the slot keeps what it
            // already showed.
            if(spriteInstance != null)
            {
                spriteSlot.SetSprite(spriteInstance, true);
            }
        }
        #endregion
    }
}

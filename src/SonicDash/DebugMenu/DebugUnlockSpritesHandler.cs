/*
 * Button handler that adds a new instance of every enabled sprite to the inventory under one
 * player-state writer. It then marks sprite slots 0 to 2 unlocked under a second writer.
 */
using SonicDash.Sprites;
using SonicDash.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class DebugUnlockSpritesHandler : MonoBehaviour
	{
		public void Click()
		{
			SpriteDefinition[] spriteList = SpriteDatabase.Instance.GetAllEnabledSprites();
			// Every Add in this loop receives this same writer instead of opening one per sprite.
			using (PlayerStateWriter writer = new PlayerStateWriter("DebugUnlockSpritesHandler"))
			{
				for (int i = 0, iLen= spriteList.Length; i < iLen; ++i)
				{
					// Each sprite from the enabled list is checked again with
					// IsSpriteEnabledInGame before an instance is created.
					if (SpriteDatabase.Instance.IsSpriteEnabledInGame(spriteList[i]))
					{
						SpriteInstance newSpriteInstance = SpriteInventory.Instance.CreateSpriteInstance(spriteList[i]);
						SpriteInventory.Instance.Add(newSpriteInstance, writer);
					}
				}
			}
			
			using (PlayerStateWriter writer = new PlayerStateWriter("Debug Unlock Sprite Slots"))
			{
				for (int i = 0; i < 3; ++i)
				{
					writer.PlayerState.SetSpriteSlotUnlocked(i, true);
				}
			}
		}

		protected void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Click);
		}
	}
}

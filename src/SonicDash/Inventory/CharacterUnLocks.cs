/*
 * Tracks unlocked characters as bits in PlayerState.CharacterUnlocks, where bit n stands for
 * character ID n, and handles buying characters through the Vendor. Every mask change goes through
 * OnCharacterUnLockChange, which writes the whole mask into either the caller's PlayerStateWriter
 * or a new writer of its own. A purchase carries the character as metadata, so
 * ConfirmPurchaseCharacter can unlock it with the purchase's writer. A newly created player state
 * starts with only one character's bit set, the same bit ResetCharacterUnlocks restores.
 */
using SonicDash.Constants;
using UnityEngine;
using SonicDash.UI.Content;
using SonicDash.UI;
using System;
using SonicDash.FTUE;

namespace SonicDash.Inventory
{
	public class CharacterUnLocks : MonoSingleton<CharacterUnLocks> 
	{
		const string CharacterUnLocksProperty	= "CharacterUnLocks";

		/// <summary>
		/// Character and cost awaiting confirmation; UnpurchasedCharacter sets them before the
		/// dialog opens, and CancelPurchaseCharacter resets the character to None.
		/// </summary>
		CharacterDefines.Type					m_currentPurchaseCharacter;
		int										m_currentPurchaseCost;

		public void ResetCharacterUnlocks()
		{
			// Now unlock base game characters
			OnCharacterUnLockChange(1 << CharacterDefines.GetCharacterID(CharacterDefines.Type.Sonic));
		}


		#region Paid sprites

		public CharacterDefines.Type CurrentPurchaseCharacter
		{
			get{return m_currentPurchaseCharacter;}
			set{m_currentPurchaseCharacter = value;}
		}

		public int CurrentCharacterCost
		{
			get{return m_currentPurchaseCost;}
			set{m_currentPurchaseCost = value;}
		}

		public int GetCharacterCost(CharacterDefines.Type character)
		{
			string	productID	= CharacterUnLockCosts.Instance.GetCharacterUnlockProductID(character);
			VendorProduct product	= Vendor.Instance.GetProduct(productID);
			if (product)
			{
				int cost;
				VendorProduct.ProductCost.Type costType;

				product.CalculateCost(0, out cost, out costType);
				return cost;
			}

			// -1 marks a product the Vendor did not return.
			return -1;
		}
		
		/// <summary>
		/// With no product the cost is -1, so any non-negative ring count passes and the character
		/// counts as affordable.
		/// </summary>
		public bool CanAffordCharacter(CharacterDefines.Type character)
		{
			// Check for Red Star Ring cost
			if(PlayerState.Instance.RedStarRings< GetCharacterCost(character) )
			{
				return false;
			}
			return true;
		}
		
		public void UnpurchasedCharacter(CharacterDefines.Type character)
		{
			// Show confirmation window
			m_currentPurchaseCharacter = character;
			m_currentPurchaseCost = GetCharacterCost(character);
			DialogSystem.Instance.ShowPage(DialogPageIdentifier.character_unpurchased);
		}
		
		public void PurchaseCharacter( CharacterDefines.Type character, bool enqueuePage )
		{
			string	productID	= CharacterUnLockCosts.Instance.GetCharacterUnlockProductID(character);

			Vendor.PurchaseContext purchase	= new Vendor.PurchaseContext(productID);
			purchase.PromptWhenShortOfFunds	= true;

			// Attach our character to the metadata
			purchase.Metadata				= character;

			Vendor.Instance.AttemptPurchase(purchase, ConfirmPurchaseCharacter);
		}
		#endregion
		
		/// <summary>
		/// Characters with a negative ID have no bit and are reported as unlocked; otherwise, for
		/// example, ID 3 tests the mask against 8.
		/// </summary>
		public bool GetIsUnlocked(CharacterDefines.Type character)
		{
			bool returnValue	= true;
			int characterID		= CharacterDefines.GetCharacterID(character);

			if (characterID >= 0)
			{
				returnValue	= (PlayerState.Instance.CharacterUnlocks&(1<<characterID))!=0;
			}
			return returnValue;
		}

		public void UnLock(CharacterDefines.Type character, PlayerStateWriter writer = null)
		{
			int characterID	= CharacterDefines.GetCharacterID(character);
			if (characterID >= 0)
			{
				int newCharacterUnlock	= PlayerState.Instance.CharacterUnlocks;
				// Masking the ID to 0-31 keeps the shift inside a 32-bit int; for example, ID 33
				// sets bit 1.
				newCharacterUnlock		|= 1 << (characterID & 31);
				// The stat increase and the event happen on every call, even when the bit was
				// already set.
				PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.CharactersUnlocked, 1);
				HLEventDispatch.GenerateEvent("OnUnlockCharacter", writer);
				
				OnCharacterUnLockChange(newCharacterUnlock, writer);
			}
		}
		
		/// <summary>
		/// Unlike UnLock, this raises no event, changes no stat and always writes through its own
		/// writer.
		/// </summary>
		public void Lock(CharacterDefines.Type character)
		{
			int characterID	= CharacterDefines.GetCharacterID(character);
			if (characterID >= 0)
			{
				int newCharacterUnlock	= PlayerState.Instance.CharacterUnlocks;
				newCharacterUnlock		&= ~(1 << (characterID & 31));
				
				OnCharacterUnLockChange(newCharacterUnlock);
			}
		}
		
		protected virtual void Start()
		{
			HLEventDispatch.RegisterInterest( "PlayerStateCreated", this );
		}

		/// <summary>
		/// Returns true whether or not the purchase succeeded; only a successful one unlocks the
		/// character.
		/// </summary>
		public bool ConfirmPurchaseCharacter(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
		{
			if (success)
			{
				// PurchaseCharacter stored the character as the metadata, so this cast recovers
				// it.
				CharacterDefines.Type character = (CharacterDefines.Type) context.Metadata;
				UnLock(character, writer);
				CharacterSelectPage.Instance.UpdatePurchaseState(character);

				if (FTUEManager.Instance.IsFTUEActive()) {
					// After unlocking the character, clicking the character and Use button will save the selected team
					CharacterSelectPage.Instance.SaveTeam(writer);
				}
			}
			return true;
		}

		public void CancelPurchaseCharacter()
		{
			// Fail character purchase
			m_currentPurchaseCharacter = CharacterDefines.Type.None;
		}

		void Event_PlayerStateCreated( PlayerStateWriter writer )
		{
			writer.PlayerState.SetCharacterUnlocks( 1 << CharacterDefines.GetCharacterID( CharacterDefines.Type.Sonic ) );
		}
		
		void OnCharacterUnLockChange(int characterUnlock, PlayerStateWriter existingWriter = null)
		{
			if (existingWriter != null)
			{
				existingWriter.PlayerState.SetCharacterUnlocks( characterUnlock );
			}
			else
			{
				using (PlayerStateWriter writer = new PlayerStateWriter( "CharacterUnlocks" ))
				{	
					writer.PlayerState.SetCharacterUnlocks( characterUnlock );
				}
			}
		}
	}
}

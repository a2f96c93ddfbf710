/*
 * Merges two inbox sources behind one index: local items saved in PlayerState through a
 * PlayerStateWriter, and remote messages rebuilt from ServerDispatchMessages into in-memory
 * caches. Local items get negative MessageIDs taken from PlayerState.NextInboxId, while remote
 * items keep their positive server IDs. That sign decides how an item's text is looked up and how
 * it is claimed. Start creates the caches and registers for the fetch and new-message events,
 * whose handlers rebuild the remote list and skip messages already claimed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorsalio.Localisation;
using SonicDash.Constants;
using SonicDash.UI;
using UnityEngine;

public class InboxLevelUp : MonoBehaviour
{
	public string LevelString { get; set; }
	public string GlobalMultiplierString { get; set; }
}

namespace SonicDash.Inventory
{
    public class InboxManager : MonoSingleton<InboxManager>
	{
	    /// <summary>
	    /// One inbox entry, used both for items saved in PlayerState and for temporary remote
	    /// entries. Title and description ids are held as ints and cast back to
	    /// LanguageStringIdentifier by the getters.
	    /// </summary>
	    [PlayerStateStruct]
        public struct InboxItem
        {
            public int TitleId { get; private set; }
            public int DescriptionId { get; private set; }
            public string DescriptionString { get; private set; }
            public string ProductId { get; private set; }
            public int RewardInteger { get; private set; }

            /// <summary>
            /// The sign rule: a value of 0 or less means a local item (AddItemInternal stores minus
            /// NextInboxId), and a value above 0 is a server message ID. GetTitleString,
            /// GetDescriptionString and ClaimPrize all branch on this.
            /// </summary>
            public long MessageID { get; private set; }

	        /// <summary>
	        /// A MenuPageIdentifier stored as an int; FindItemLinkedToMenuPage compares against it.
	        /// </summary>
	        public int MenuPage { get; private set; }

            public void SetTitleId(LanguageStringIdentifier id) { TitleId = (int)id; }
            public void SetDescriptionId(LanguageStringIdentifier id) { DescriptionId = (int)id; }
            public void SetDescriptionString(string description) { DescriptionString = description; }
            public void SetProductId(string productId) { ProductId = productId; }
            public void SetRewardInteger(int rewardInteger) { RewardInteger = rewardInteger; }
			    public void SetMessageID(long messageID) { MessageID = messageID; }
	        public void SetMenuPage(int menuPage) { MenuPage = menuPage; }
			
            public LanguageStringIdentifier GetTitleId() { return (LanguageStringIdentifier)TitleId; }
            public LanguageStringIdentifier GetDescriptionId() { return (LanguageStringIdentifier)DescriptionId; }

            /// <summary>
            /// Falls back to None when no PrizeManager instance exists.
            /// </summary>
            public PrizeManager.Type GetRewardType()
            {
                if (MonoSingleton<PrizeManager>.Instance != null)
                {
                    return MonoSingleton<PrizeManager>.Instance.ProductIdToRewardType(ProductId);
                }
                return PrizeManager.Type.None;
            }

            /// <summary>
            /// Uses the current language to lookup the description.
            /// </summary>
            public string GetDescriptionString()
            { 
               // A local item prefers its localized DescriptionId and uses the raw
               // DescriptionString only when that id is 0. A remote item reads the text parsed
               // during the last refresh.
               if(MessageID <=0)
               {
			      if(DescriptionId != 0)
			      {
				      return Lorsalio.Localisation.HLLanguage.Strings.GetString((LanguageStringIdentifier)DescriptionId);
			      }
			      else
			      {
				      return DescriptionString;
			      }
               }
               else
               {
                  return MonoSingleton<InboxManager>.Instance.LookUpRemoteItemDescription(MessageID);
               }
            }

            /// <summary>
            /// Uses the current language to lookup the title.
            /// </summary>
            public string GetTitleString() 
            {
               // Local titles always come from TitleId; unlike descriptions, there is no
               // raw-string fallback.
               if(MessageID <=0 )
               {
                  return Lorsalio.Localisation.HLLanguage.Strings.GetString((LanguageStringIdentifier)TitleId);
               }
               else
               {
                  return MonoSingleton<InboxManager>.Instance.LookUpRemoteItemCaption(MessageID);
               }
			}
        }

        /// <summary>
        /// Rebuilt from scratch on every refresh. It holds only unclaimed server messages and is
        /// never saved.
        /// </summary>
        private List<InboxItem> m_remoteInboxItemCache;
        /// <summary>
        /// Parsed body text keyed by server MessageID, filled together with the item cache.
        /// </summary>
        private Dictionary<long, string> m_remoteMessageStringCache;
        private Dictionary<long, string> m_remoteMessageCaptionStringCache;

        /// <summary>
        /// Local items count first, then remote ones, which matches the index order GetItem uses.
        /// Start must have run, because it creates the remote cache.
        /// </summary>
        public int NumItems
        {
            get
            {
                int numItems = PlayerState.Instance.LocalInboxItems.Count + m_remoteInboxItemCache.Count;
                return numItems;
            }
        }

        /// <summary>
        /// Both event handlers set this to true; nothing in this class sets it back to false.
        /// </summary>
        public bool IsUpdated { get; set; }

	    /// <summary>
	    /// Overloads without a writer wrap the call in their own PlayerStateWriter. Overloads that
	    /// take a writer let a caller group the addition with other changes under one writer.
	    /// </summary>
	    public void AddItem(LanguageStringIdentifier titleId, LanguageStringIdentifier descriptionId, MenuPageIdentifier menuPage)
	    {
			using (var writer = new PlayerStateWriter("Add Inbox Item"))
			{
				AddItem(titleId, descriptionId, menuPage, writer);
			}
	    }

	    /// <summary>
	    /// Menu-page items have no product and no quantity, so claiming one awards nothing and only
	    /// removes it.
	    /// </summary>
	    public void AddItem(LanguageStringIdentifier titleId, LanguageStringIdentifier descriptionId, MenuPageIdentifier menuPage, PlayerStateWriter writer)
	    {
		    AddItemInternal(titleId, descriptionId, string.Empty, string.Empty, 0, menuPage, writer);
	    }

        public void AddItem(LanguageStringIdentifier titleId, LanguageStringIdentifier descriptionId, string productId, int quantity)
        {
            using (var writer = new PlayerStateWriter("Add Inbox Item"))
            {
                AddItem(titleId, descriptionId, productId, quantity, writer);
            }
        }
        
        public void AddItem(LanguageStringIdentifier titleId, LanguageStringIdentifier descriptionId, string productId, int quantity, PlayerStateWriter writer)
        {
			AddItemInternal(titleId, descriptionId, string.Empty, productId, quantity, MenuPageIdentifier.None, writer);
        }

        /// <summary>
        /// Takes a ready-made description string instead of a language id.
        /// </summary>
        public void AddItem(LanguageStringIdentifier titleId, string descriptionString, string productId, int quantity, PlayerStateWriter writer)
        {
			AddItemInternal(titleId, LanguageStringIdentifier.None, descriptionString, productId, quantity, MenuPageIdentifier.None, writer);
        }

        /// <summary>
        /// Shared builder behind every AddItem overload.
        /// </summary>
        private void AddItemInternal(LanguageStringIdentifier titleId, LanguageStringIdentifier descriptionId, string descriptionString, string productId, int quantity, MenuPageIdentifier menuPage, PlayerStateWriter writer)
        {
            InboxItem inboxItem = new InboxItem();
            inboxItem.SetTitleId(titleId);
            inboxItem.SetDescriptionId(descriptionId);
            inboxItem.SetDescriptionString(descriptionString);
            inboxItem.SetProductId(productId);
            inboxItem.SetRewardInteger(quantity);
		    inboxItem.SetMenuPage((int)menuPage);
			// Negated so the item falls on the local side of the sign rule: NextInboxId 7 gives
			// MessageID -7. The counter is advanced after each entry is added below.
			inboxItem.SetMessageID(-PlayerState.Instance.NextInboxId);
            
			// A prize box is split into one entry per box, each with quantity 1. Quantity 3
			// therefore adds three entries and advances NextInboxId three times. The MessageID is
			// set once above, so all three entries share it. Telemetry then records the full
			// quantity once.
			if (MonoSingleton<PrizeBoxManager>.Instance.IsProductPrizeBox(productId))
            {
                inboxItem.SetRewardInteger(1);
                for (int i = 0; i < quantity; ++i)
                {
                    writer.PlayerState.AddToInbox(inboxItem);
                    writer.PlayerState.IncrementNextInboxId();
                }
                
                var prodructBox = Vendor.Instance.GetProduct(productId);
                SonicDash.Analytics.Telemetry.A2_BenefitGranted(prodructBox, quantity, null, Lorsalio.ProvideContentSource.Reward, "Inbox");
            }
            else
            {
                // Any other product becomes a single entry whose RewardInteger is the full
                // quantity.
                writer.PlayerState.AddToInbox(inboxItem);
				writer.PlayerState.IncrementNextInboxId();
			}
        }

	    /// <summary>
	    /// Searches local items only. It returns the local index, which is also the combined index
	    /// GetItem takes because local items come first, or -1 when there is no match.
	    /// </summary>
	    public int FindItemLinkedToMenuPage(MenuPageIdentifier menuPage)
	    {
			for (int i = 0; i < PlayerState.Instance.LocalInboxItems.Count; ++i)
			{
				if (PlayerState.Instance.LocalInboxItems[i].MenuPage == (int)menuPage)
				{
					return i;
				}
			}

			return -1;
	    }

        /// <summary>
        /// Indices past the local count map into the remote cache: with 2 local and 3 remote items,
        /// index 3 returns remote item 1. An index at or past NumItems makes the list throw.
        /// </summary>
        public InboxItem GetItem(int item)
        {
            if (item < PlayerState.Instance.LocalInboxItems.Count)
            {
                return PlayerState.Instance.LocalInboxItems[item];
            }
            else
            {
                item -= PlayerState.Instance.LocalInboxItems.Count;
                return m_remoteInboxItemCache[item];
            }
        }

        /// <summary>
        /// Matches on MessageID rather than on index. If no entry matches, nothing is awarded and
        /// nothing is removed.
        /// </summary>
        public void ClaimPrize(InboxItem item)
        {
            if (item.MessageID > 0)
            {
                //Its a remote message
                for (int i = 0; i < m_remoteInboxItemCache.Count; i++)
                {
                    if (m_remoteInboxItemCache[i].MessageID == item.MessageID)
                    {
                        MonoSingleton<PrizeManager>.Instance.ResetPrizeLog();
                        using (var writer = new PlayerStateWriter("Claim Remote Inbox Item"))
                        {
                            // Reads product and quantity from the cached entry, not from the
                            // passed copy. An empty ProductId skips the award, but the message is
                            // still claimed.
                            if (m_remoteInboxItemCache[i].ProductId.Length > 0)
                            {
                                MonoSingleton<PrizeManager>.Instance.AwardPrize(m_remoteInboxItemCache[i].ProductId, m_remoteInboxItemCache[i].RewardInteger, false, writer);
                            }
                            CTNetTypes.MessageClaim claim = new CTNetTypes.MessageClaim();
                            claim.MessageId = item.MessageID;
                            // RecordClaimedMessage adds the ID to the list that
                            // RefreshRemoteInboxItems filters against, so the message does not
                            // come back when the server list is rebuilt.
                            writer.AttachMessageClaim(claim);
                            writer.PlayerState.RecordClaimedMessage(item.MessageID);
                        }
                        // Removed only after the writer block has ended. The loop breaks straight
                        // after, so the shifted list is never iterated again.
                        m_remoteInboxItemCache.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                //Its a local message
                //Find it...
                for (int i = 0; i < PlayerState.Instance.LocalInboxItems.Count; i++)
                {
                    if (PlayerState.Instance.LocalInboxItems[i].MessageID == item.MessageID)
                    {
                        MonoSingleton<PrizeManager>.Instance.ResetPrizeLog();
                        using (var writer = new PlayerStateWriter("Claim Inbox Item"))
                        {
                            // Unlike the remote branch, the award here reads the passed item
                            // rather than the stored one.
                            if (item.ProductId.Length > 0)
                            {
                                MonoSingleton<PrizeManager>.Instance.AwardPrize(item.ProductId, item.RewardInteger, false, writer);
                            }
                            // Removes by the found index i, which is the first local entry with
                            // this MessageID. Split prize-box entries share one ID, so each claim
                            // removes one of them.
                            writer.PlayerState.RemoveFromInbox(i);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// An ID not parsed during the last refresh, including any local ID, falls back to the
        /// default inbox message text.
        /// </summary>
        public string LookUpRemoteItemDescription(long messageId)
        {
            string description;
            if (m_remoteMessageStringCache.TryGetValue(messageId, out description))
            {
                return description;
            }
            return Lorsalio.Localisation.HLLanguage.Strings.GetString(
				LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE);
        }

        /// <summary>
        /// Captions fall back to the same default message string as descriptions, not to a title
        /// string.
        /// </summary>
        public string LookUpRemoteItemCaption(long messageId)
        {
            string description;
            if (m_remoteMessageCaptionStringCache.TryGetValue(messageId, out description))
            {
                return description;
            }
            return Lorsalio.Localisation.HLLanguage.Strings.GetString(
				LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE);
        }

        public void Refresh()
		{
            RefreshRemoteInboxItems();
        }
        
		/// <summary>
		/// The caches are created here, so NumItems, GetItem and the remote lookups throw
		/// NullReferenceException if called before Start.
		/// </summary>
		void Start()
		{
            m_remoteInboxItemCache = new List<InboxItem>();
            m_remoteMessageStringCache = new Dictionary<long, string>();
            m_remoteMessageCaptionStringCache = new Dictionary<long, string>();
            HLEventDispatch.RegisterInterest(EventNames.OnInboxMessagesFetched, this);
		    HLEventDispatch.RegisterInterest(EventNames.OnInboxMessagesHasNewMessage, this);
        }

		/// <summary>
		/// Both handlers do the same thing: rebuild the remote list, then set IsUpdated.
		/// </summary>
		void Event_OnInboxMessagesFetched()
		{
            Refresh();
            IsUpdated = true;
        }

        void Event_OnInboxMessagesHasNewMessage()
        {
            Refresh();
            IsUpdated = true;
        }

        /// <summary>
        /// Bit 1 of flags marks text to show as is. Otherwise the text is split on commas, and each
        /// token that is not an integer but names a LanguageStringIdentifier is replaced by its
        /// localized string. The first token then becomes the format string for the rest. For
        /// "INBOX_DEFAULT_MESSAGE,5", token 0 becomes the localized default message and "5" is
        /// passed as {0}. Without bit 1, a comma meant as plain text still splits the message.
        /// </summary>
        string ParseRemoteString(string message, int flags)
        {
            if ((flags & 1) != 0)
            {
                return message;
            }

            var args = message.Split(',');
            for (int n = 0; n < args.Length; ++n)
            {
                int i;
                // Integer tokens are skipped before Enum.Parse, which would otherwise accept a
                // number as an enum value and replace it with a localized string.
                if (!int.TryParse(args[n], out i))
                {
                    try
                    {
                        // Enum.Parse throws for tokens that are not member names; the empty catch
                        // leaves such tokens unchanged.
                        LanguageStringIdentifier id = (LanguageStringIdentifier)System.Enum.Parse(typeof(LanguageStringIdentifier), args[n]);
                        args[n] = HLLanguage.Strings.GetString(id);
                    }
                    catch{}
                }
            }

            // The remaining tokens are passed as strings, whether localized or not. string.Format
            // throws FormatException if the first token refers to a placeholder beyond them.
            return string.Format(args[0], args.Skip(1).ToArray());
        }

        /// <summary>
        /// Rebuilds in two passes. The first adds every server message not yet claimed; the second
        /// drops claimed IDs the server no longer lists, so the claimed list only keeps IDs the
        /// filter still needs.
        /// </summary>
        void RefreshRemoteInboxItems()
        {
            m_remoteInboxItemCache.Clear();
            m_remoteMessageStringCache.Clear();
            m_remoteMessageCaptionStringCache.Clear();

            // With no server list, the caches stay empty and the claimed list is left alone, so
            // recorded claims are kept until a list arrives.
            if (ServerDispatchMessages.Messages == null)
            {
                return;
            }

            for (int i = 0; i < ServerDispatchMessages.Messages.Count; i++)
            {
               // ClaimedRemoteInboxItems holds the IDs that ClaimPrize recorded through
               // RecordClaimedMessage.
               if (!PlayerState.Instance.ClaimedRemoteInboxItems.Contains(ServerDispatchMessages.Messages[i].MessageID))
               {
                  //if has not already claimed
                  ServerDispatchMessages.MessageEntry msg = ServerDispatchMessages.Messages[i];
                  InboxItem temporaryInboxItem = new InboxItem();

                  // Dictionary.Add throws if the server list repeats a MessageID.
                  m_remoteMessageStringCache.Add(msg.MessageID, ParseRemoteString(msg.Body, msg.Flags));
                  m_remoteMessageCaptionStringCache.Add(msg.MessageID, ParseRemoteString(msg.Caption, msg.Flags));

                  temporaryInboxItem.SetMessageID(msg.MessageID);
                  temporaryInboxItem.SetProductId(msg.GiftProductId);
                  temporaryInboxItem.SetRewardInteger(msg.GiftQuantity);

                  m_remoteInboxItemCache.Add(temporaryInboxItem);
               }
            }

            // Walks backwards so that RemoveClaimedMessage(i) only shifts entries already checked.
            // Each removal opens its own writer.
            for (int i = PlayerState.Instance.ClaimedRemoteInboxItems.Count - 1; i >= 0; i--)
            {
                bool exists = false;
                for(int j=0; j<ServerDispatchMessages.Messages.Count; j++)
                {
                    if (ServerDispatchMessages.Messages[j].MessageID == PlayerState.Instance.ClaimedRemoteInboxItems[i])
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    using (var writer = new PlayerStateWriter("Clean Up Claimed Inbox Items"))
                    {
                        writer.PlayerState.RemoveClaimedMessage(i);
                    }
                }
            }
        }

        /// <summary>
        /// Adds three entries by product ID plus one entry with no product, and each call opens its
        /// own writer.
        /// </summary>
        public void AddTestRewards()
        {
			// Add some rewards so we can test what the rewards UI then looks like.
			this.AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, "BronzeBox", 1);
			this.AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, "SilverBox", 1);
			this.AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, "GoldBox", 1);
			this.AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, MenuPageIdentifier.None);
		}
	}
}

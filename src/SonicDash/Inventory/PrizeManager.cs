/*
 * Grants prizes by product id. Each id maps to a reward Type through a dictionary built on Awake.
 * AwardPrizeType adjusts the quantity where the type needs it, records the award in an in-memory
 * log and hands a reward context to the Vendor singleton; the public award methods then decide
 * which overlay, if any, to open. Prize boxes are recognised and described through
 * PrizeBoxManager, while the four box sprites serialized here back the type-based image lookups. A
 * static importance list ranks reward types for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorsalio.Localisation;
using SonicDash.UI;
using UnityEngine;

namespace SonicDash.Inventory
{
    public class PrizeManager : MonoSingleton<PrizeManager>
    {
        public enum Type
        {
            /// <summary>
            /// None is returned for any product id missing from the dictionary; the other members
            /// count up from 0.
            /// </summary>
            None = -1,
            Ring, //0
            RedRing,//1
            Sprite,
            VipMode,
            XP,
            SpriteSlot,
            BronzeBox,
            SilverBox,
            GoldBox,
            PlatinumBox,
        }

        public class PrizeLogItem
        {
            public string ProductId { get; set; }
            public int Quantity { get; set; }
            public Vendor.RewardContext Context { get; set; }
        }



        //Importance of rewards. From top is most important to be displayed, to bottom is least
        private static List<Type> s_rewardImportance = new List<Type>{ 
            Type.XP,
            Type.Ring,
            Type.RedRing,
            Type.Sprite,
            Type.BronzeBox,
            Type.SilverBox,
            Type.GoldBox,
            Type.PlatinumBox,
            Type.SpriteSlot,
            Type.VipMode};


        [SerializeField]
        private Sprite m_bronzeBoxImage;

        [SerializeField]
        private Sprite m_silverBoxImage;

        [SerializeField]
        private Sprite m_goldBoxImage;

        [SerializeField]
        private Sprite m_platinumBoxImage;

        /// <summary>
        /// Every award appends one entry here, and entries stay until ResetPrizeLog. PrizeLog
        /// exposes this list itself, so callers can read or change it directly.
        /// </summary>
        private List<PrizeLogItem> m_prizeLog = new List<PrizeLogItem>();

        public List<PrizeLogItem> PrizeLog
        {
            get { return m_prizeLog; }
        }

        public void ResetPrizeLog()
        {
            PrizeLog.Clear();
        }


        /// <summary>
        /// Filled on Awake, so the id and type lookups must not be called before this singleton has
        /// woken. Several ids share a type: Sprite, DurableSprite and ConsumeableSprite all give
        /// Type.Sprite, while SpriteSlot has no id at all.
        /// </summary>
        private Dictionary<string, Type> m_rewardTypeDictionary;

        protected override void Awake()
        {
            base.Awake();

            m_rewardTypeDictionary = new Dictionary<string, Type>();

            //IDENTIFIER, TYPE
            m_rewardTypeDictionary.Add("GoldRing", PrizeManager.Type.Ring);
            m_rewardTypeDictionary.Add("RedStarRing", PrizeManager.Type.RedRing);
            m_rewardTypeDictionary.Add("Sprite", PrizeManager.Type.Sprite);
            m_rewardTypeDictionary.Add("VIPModePrize", PrizeManager.Type.VipMode);
            m_rewardTypeDictionary.Add("VIPModePrize2", PrizeManager.Type.VipMode);
            m_rewardTypeDictionary.Add("BronzeBox", PrizeManager.Type.BronzeBox);
            m_rewardTypeDictionary.Add("SilverBox", PrizeManager.Type.SilverBox);
            m_rewardTypeDictionary.Add("GoldBox", PrizeManager.Type.GoldBox);
            m_rewardTypeDictionary.Add("PlatinumBox", PrizeManager.Type.PlatinumBox);
            m_rewardTypeDictionary.Add("XP", PrizeManager.Type.XP);

            // These variant ids reuse existing types, so the reverse lookup cannot tell them
            // apart.
            m_rewardTypeDictionary.Add("DurableSprite", PrizeManager.Type.Sprite);
            m_rewardTypeDictionary.Add("ConsumeableSprite", PrizeManager.Type.Sprite);

            m_rewardTypeDictionary.Add("BronzeBoxnoXP", PrizeManager.Type.BronzeBox);
            m_rewardTypeDictionary.Add("SilverBoxnoXP", PrizeManager.Type.SilverBox);
            m_rewardTypeDictionary.Add("GoldBoxnoXP", PrizeManager.Type.GoldBox);
            m_rewardTypeDictionary.Add("PlatinumBoxnoXP", PrizeManager.Type.PlatinumBox);
        }

        public void AwardPrize(string productId, int prizeValue, bool showPopup, PlayerStateWriter writer)
        {
            // Runs first because it can rewrite prizeValue, and the overlay must show the
            // rewritten value; for a VipMode product the passed value is replaced by the product's
            // VIPMode quantity.
            AwardPrizeType( productId, ref prizeValue, writer, showPopup );

            bool isPrizeBox  = MonoSingleton<PrizeBoxManager>.Instance.IsProductPrizeBox(productId);
            PrizeManager.Type type = ProductIdToRewardType( productId );
            // Sprites get their own dialog through the callback set in AwardPrizeType, prize boxes
            // get no overlay here, and XP is never announced this way. Everything else, including
            // unknown ids as Type.None, opens the generic overlay when showPopup is set.
            if( showPopup && !isPrizeBox && type != PrizeManager.Type.Sprite && type != PrizeManager.Type.XP )
            {
                AwardDialogHelper.OpenPrizeAwardOverlay( type, prizeValue );
            }
        }

        public void AwardDistancePrize(string productId, int prizeValue, float curr, float target, bool showPopup )
        {
            // Unlike AwardPrize, this creates its own writer, scoped to the award and the overlay
            // call. When showPopup is set, the distance overlay opens for every type, Sprite
            // included.
            using( PlayerStateWriter writer = new PlayerStateWriter( "Award Prize" ) )
            {
                AwardPrizeType(productId, ref prizeValue, writer, showPopup );

                PrizeManager.Type type = ProductIdToRewardType( productId );
                if( showPopup )
                {
                    AwardDialogHelper.OpenDistanceOverlay( curr, target, type, prizeValue );
                }
            }
            
        }

        public string RewardTypeToProductId(PrizeManager.Type rewardType)
        {
            // Searches the id-to-type map in reverse. When several ids share a type, the id
            // returned depends on the dictionary's enumeration order. A type with no id yields the
            // default pair, whose null Key becomes string.Empty below.
            string key = m_rewardTypeDictionary.FirstOrDefault(x => x.Value == rewardType).Key;
            // note that FirstOrDefault will return the invalid (default) value if not found meaning that we must check the parameter is null
            if (key != null)
            {
                return key;
            }

            return string.Empty;
        }

        public PrizeManager.Type ProductIdToRewardType( string productId )
        {
            PrizeManager.Type rewardType;
            // An unknown id maps to Type.None rather than throwing.
            if (m_rewardTypeDictionary.TryGetValue(productId, out rewardType))
            {
                return rewardType;
            }

            return PrizeManager.Type.None;
        }

        public Sprite ProductIdToPrizeImage( string productId )
        {
            // Box art for a product id comes from PrizeBoxManager, whereas RewardTypeToPrizeImage
            // uses the sprites serialized on this component.
            return MonoSingleton<PrizeBoxManager>.Instance.GetPrizeBoxSprite( productId );
        }

        public string ProductIdToPrizeText( string productId )
        {
            return MonoSingleton<PrizeBoxManager>.Instance.GetPrizeBoxName( productId );
        }

        public LanguageStringIdentifier ProductIdToPrizeTextIdentifier( string productId )
        {
            return MonoSingleton<PrizeBoxManager>.Instance.GetPrizeBoxNameIdentifier( productId );
        }
        
        public Sprite RewardTypeToPrizeImage( PrizeManager.Type rewardType )
        {
            switch ( rewardType )
            {
                case PrizeManager.Type.BronzeBox:
                    return BronzeBoxImage;
                case PrizeManager.Type.SilverBox:
                    return SilverBoxImage;
                case PrizeManager.Type.GoldBox:
                    return GoldBoxImage;
                case PrizeManager.Type.PlatinumBox:
                    return PlatinumBoxImage;
                // Any type that is not a box, None included, falls back to the bronze image.
                default:
                    return BronzeBoxImage;
            }
        }

        public string RewardTypeToPrizeText(PrizeManager.Type rewardType)
        {
            switch (rewardType)
            {
                case PrizeManager.Type.BronzeBox:
                    return Lorsalio.Localisation.HLLanguage.Strings.GetString( LanguageStringIdentifier.LABEL_BRONZE_PRIZE );
                case PrizeManager.Type.SilverBox:
                    return Lorsalio.Localisation.HLLanguage.Strings.GetString( LanguageStringIdentifier.LABEL_SILVER_PRIZE );
                case PrizeManager.Type.GoldBox:
                    return Lorsalio.Localisation.HLLanguage.Strings.GetString( LanguageStringIdentifier.LABEL_GOLD_PRIZE );
                case PrizeManager.Type.PlatinumBox:
                    return Lorsalio.Localisation.HLLanguage.Strings.GetString( LanguageStringIdentifier.LABEL_PLATINUM_PRIZE );
                // Types that are not boxes reuse the bronze label.
                default:
                    return Lorsalio.Localisation.HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_BRONZE_PRIZE);
            }
        }


        private void AwardPrizeType( string productId, ref int prizeValue, PlayerStateWriter writer, bool show_popup )
        {
            Vendor.RewardContext rewardContext = null;

            Vendor.OnPurchaseComplete callback = null;

            // The context takes the quantity as passed in. A VipMode override below changes only
            // prizeValue and the log entry, not this context.
            rewardContext = new Vendor.RewardContext( productId );
            rewardContext.Quantity = prizeValue;

            PrizeManager.Type rewardType = ProductIdToRewardType( productId );
            switch ( rewardType )
            {
                case PrizeManager.Type.Sprite:
                    if ( show_popup )
                    {
                        // The sprite dialog needs the awarded instance, which only arrives in the
                        // Vendor completion callback, so the popup is deferred to
                        // AwardSpritePopup.
                        callback = AwardSpritePopup;
                    }
                    break;
                case PrizeManager.Type.VipMode:
                    // Expects the Vendor to know this product id; the override reaches the caller
                    // through the ref parameter.
                    VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct( productId );
                    // The VIPMode item quantity is the amount of VIP hours to grant the user.
                    prizeValue = product.GetQuantityOfItem( "VIPMode" );
                    break;
            }
            
            var prizeItem = new PrizeManager.PrizeLogItem();
            prizeItem.ProductId = productId;
            prizeItem.Quantity = prizeValue;
            prizeItem.Context = rewardContext;
            
            // Logged before the Vendor is asked to grant the reward, so the award is in the log
            // whatever the Vendor then does with it.
            m_prizeLog.Add(prizeItem);

            if ( rewardContext != null )
            {
                // The reason string is the type name prefixed with Prize: Type.Ring gives
                // PrizeRing, and an unknown id gives PrizeNone.
                MonoSingleton<Vendor>.Instance.RewardContent( rewardContext, writer, callback, "Prize" + rewardType.ToString() );
            }
        }

        private bool AwardSpritePopup( bool success, PlayerStateWriter writer, Vendor.VendorContext context )
        {
            if ( success )
            {
                SpriteDropDialog dialog = UnityEngine.Object.FindObjectOfType<SpriteDropDialog>();
                // The context metadata is cast to a sprite instance, and the dialog is found in
                // the scene and shown through DialogSystem.ShowPage, which keeps any open dialog
                // queued behind it.
                dialog.SpriteWon = ( Sprites.SpriteInstance )context.Metadata;
                dialog.AwardingFTUESprite = false;
                DialogSystem.Instance.ShowPage( DialogPageIdentifier.sprite_drop_dialog );
            }
            // Returns true whether or not the reward succeeded.
            return true;

        }

        public static int CalcRewardImportance( PrizeManager.Type rewardType )
        {
            int importance = -1;
            // Importance is the position in s_rewardImportance, with lower values shown first: XP
            // gives 0, Ring 1 and VipMode 9, while a type not in the list, such as None, gives -1.
            int index = s_rewardImportance.FindIndex(item => item.Equals(rewardType));
            if (index >= 0)
            {
                importance = index;
            }
            return importance;
        }

        public Sprite BronzeBoxImage
        {
            get { return m_bronzeBoxImage; }
        }

        public Sprite SilverBoxImage
        {
            get { return m_silverBoxImage; }
        }
        
        public Sprite GoldBoxImage
        {
            get { return m_goldBoxImage; }
        }
        
        public Sprite PlatinumBoxImage
        {
            get { return m_platinumBoxImage; }
        }
    }
    
}

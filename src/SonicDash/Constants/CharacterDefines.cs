/*
 * Maps each playable character type to the names and identifiers used for it: asset bundle name,
 * scene name, product name, and localisation keys for the name, the signature ability and the
 * score bonus text. Every lookup is a switch over the five playable types that falls back to an
 * empty string or LanguageStringIdentifier.None for None or any other value. GetCharacterID and
 * GetCharacteTypeFromID convert between the enum and a zero-based index by an offset of one.
 */
using System;
using UnityEngine;

namespace SonicDash.Constants
{
    public class CharacterDefines
    {
        /// <summary>
        /// None comes first, so it is 0 and the playable types run from Sonic = 1 to Sticks = 5;
        /// the ID conversions at the end depend on this, and inserting a member before Sticks would
        /// shift the ID of every later type.
        /// </summary>
        public enum Type
        {
            None,
            Sonic,
            Tails,
            Knuckles,
            Amy,
            Sticks,
        }

        public const int MaxLoadedCharacters = 3;
        public const string CharacterRootTag = "CharacterRoot";

        /// <summary>
        /// None or a cast value outside the five types yields string.Empty, so an empty result
        /// means there is no bundle for that value.
        /// </summary>
        public static string GetBundleName(Type character)
        {
            switch (character)
            {
                case Type.Sonic:
                    return "CharacterSonic";
                case Type.Tails:
                    return "CharacterTails";
                case Type.Knuckles:
                    return "CharacterKnuckles";
                case Type.Amy:
                    return "CharacterAmy";
                case Type.Sticks:
                    return "CharacterSticks";
            }

            return string.Empty;
        }

        /// <summary>
        /// Scene names use the lower-case s_character_ prefix, unlike the bundle names; unknown
        /// types give an empty string.
        /// </summary>
        public static string GetSceneName(Type character)
        {
            switch (character)
            {
                case Type.Sonic : return "s_character_sonic";
                case Type.Tails : return "s_character_tails";
                case Type.Knuckles : return "s_character_knuckles";
                case Type.Amy : return "s_character_amy";
                case Type.Sticks : return "s_character_sticks";
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Returns the same strings as GetBundleName for every type, but it is a separate table, so
        /// changing one does not change the other.
        /// </summary>
        public static string GetProductName(Type character)
        {
            switch (character)
            {
                case Type.Sonic     : return "CharacterSonic";
                case Type.Tails     : return "CharacterTails";
                case Type.Knuckles  : return "CharacterKnuckles";
                case Type.Amy       : return "CharacterAmy";
                case Type.Sticks    : return "CharacterSticks";
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns only a localisation key, not text; None is returned for a type with no name
        /// entry.
        /// </summary>
        public static Lorsalio.Localisation.LanguageStringIdentifier GetLocalisedName(Type character)
        {
            switch (character)
            {
                case Type.Sonic: 
                    return Lorsalio.Localisation.LanguageStringIdentifier.NAME_SONIC;
                case Type.Tails: 
                    return Lorsalio.Localisation.LanguageStringIdentifier.NAME_TAILS;
                case Type.Knuckles: 
                    return Lorsalio.Localisation.LanguageStringIdentifier.NAME_KNUCKLES;
                case Type.Amy: 
                    return Lorsalio.Localisation.LanguageStringIdentifier.NAME_AMY;
                case Type.Sticks: 
                    return Lorsalio.Localisation.LanguageStringIdentifier.NAME_STICKS;
            }

            return Lorsalio.Localisation.LanguageStringIdentifier.None;
        }

        /// <summary>
        /// shortDesc wins when both flags are set, and the short key is also returned when neither
        /// flag is set, so only shortDesc false with longDesc true selects the long key. For
        /// example, (Tails, false, true) gives SIGNATURE_ABILITY_TAILS_LONG and (Tails, false,
        /// false) gives SIGNATURE_ABILITY_TAILS_SHORT.
        /// </summary>
        public static Lorsalio.Localisation.LanguageStringIdentifier GetLocalisedSignatureAbility(Type character, bool shortDesc, bool longDesc)
        {
            switch (character)
            {
                case Type.Sonic: 
                    if(shortDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_SONIC_SHORT;
                    else if(longDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_SONIC_LONG;
                    else
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_SONIC_SHORT;
                case Type.Tails: 
                    if(shortDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_TAILS_SHORT;
                    else if(longDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_TAILS_LONG;
                    else
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_TAILS_SHORT;
                case Type.Knuckles: 
                    if(shortDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_KNUCKLES_SHORT;
                    else if(longDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_KNUCKLES_LONG;
                    else
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_KNUCKLES_SHORT;
                case Type.Amy: 
                    if(shortDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_AMY_SHORT;
                    else if(longDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_AMY_LONG;
                    else
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_AMY_SHORT;
                case Type.Sticks: 
                    if(shortDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_STICKS_SHORT;
                    else if(longDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_STICKS_LONG;
                    else
                        return Lorsalio.Localisation.LanguageStringIdentifier.SIGNATURE_ABILITY_STICKS_SHORT;
            }

            return Lorsalio.Localisation.LanguageStringIdentifier.None;
        }

        /// <summary>
        /// Uses the same flag priority as the ability lookup, but when neither flag is set it
        /// returns a third key, the plain SCORE_MULTIPLIER one for that character. For example,
        /// (Amy, false, false) gives SCORE_MULTIPLIER_AMY.
        /// </summary>
        public static Lorsalio.Localisation.LanguageStringIdentifier GetLocalisedScoreBonusDescription(Type character, bool shortDesc, bool longDesc)
        {
            switch (character)
            {
                case Type.Sonic: 
                    if(shortDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC_SHORT;
                    else if(longDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC_LONG;
                    else
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC;
                case Type.Tails: 
                    if(shortDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_TAILS_SHORT;
                    else if(longDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_TAILS_LONG;
                    else
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_TAILS;
                case Type.Knuckles: 
                    if(shortDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_KNUCKLES_SHORT;
                    else if(longDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_KNUCKLES_LONG;
                    else
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_KNUCKLES;
                case Type.Amy: 
                    if(shortDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_AMY_SHORT;
                    else if(longDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_AMY_LONG;
                    else
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_AMY;
                case Type.Sticks: 
                    if(shortDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_STICKS_SHORT;
                    else if(longDesc)
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_STICKS_LONG;
                    else
                        return Lorsalio.Localisation.LanguageStringIdentifier.SCORE_MULTIPLIER_STICKS;
            }

            return Lorsalio.Localisation.LanguageStringIdentifier.None;
        }
        
        /// <summary>
        /// Subtracts one to skip None, giving a zero-based ID: Sonic (1) becomes 0, Sticks (5)
        /// becomes 4, and None becomes -1.
        /// </summary>
        public static int GetCharacterID(Type character)
        {
            return (int)character - 1;
        }
        
        /// <summary>
        /// Inverse of GetCharacterID: ID 2 becomes Knuckles (3). No range check is made, so -1
        /// gives None and 5 or more gives an enum value with no named member, for which every
        /// lookup above returns its empty fallback.
        /// </summary>
        public static Type GetCharacteTypeFromID(int characterId)
        {
            return (Type)(characterId + 1);
        }
    }
}

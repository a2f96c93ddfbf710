/*
 * Decides which game language and locale are active and exposes the file extensions used to pick
 * localised content. On Awake it registers itself with HLLanguage and reads the device locale
 * through an Android Java call. It maps Unity's system language plus that locale onto the Language
 * enum, then narrows both choices to the masks configured in the inspector, falling back to the
 * configured defaults. ForceCurrentLanguage repeats the language part with a fixed choice and asks
 * HLLanguageStrings to reload. Both enums are bit flags, so support is tested with a bitwise AND
 * against the serialized masks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Lorsalio.Localisation
{
    public class HLLanguageState : MonoBehaviour
    {
        /// <summary>
        /// Each language is a single bit so m_supportedLanguages can hold any set of them, and a
        /// selected value is supported when masking it leaves it unchanged.
        /// </summary>
        [System.Flags]
        public enum Language
        {
            English_UK = ( 1 << 0 ),
            English_US = ( 1 << 1 ),
            French = ( 1 << 2 ),
            Italian = ( 1 << 3 ),
            German = ( 1 << 4 ),
            Spanish = ( 1 << 5 ),
            Portuguese = ( 1 << 6 ),
            Portuguese_Brazil = ( 1 << 7 ),
            Russian = ( 1 << 8 ),
            Korean = ( 1 << 9 ),
            Chinese_Simplified = ( 1 << 10 ),
            Japanese = ( 1 << 11 ),
            Chinese_Traditional = ( 1 << 12 )
        }

        [System.Flags]
        public enum Locale
        {
            Other   = ( 1 << 0 ),
            US      = ( 1 << 1 ),
            Brazil  = ( 1 << 2 ),
            Japan   = ( 1 << 3 ),
            Korea   = ( 1 << 4 ),
            China   = ( 1 << 5 ),
            Noof    = ( 32 + 1 ),
        }

        Language m_language = Language.English_UK;
        /// <summary>
        /// GetExtension indexes this table with CurrentLanguage, so that value must be one of the
        /// single-bit keys listed here or the indexer throws.
        /// </summary>
        readonly Dictionary<Language, string> LanguageExtensions = new Dictionary<Language, string>
        {
            { Language.English_UK, "uk" },
            { Language.English_US, "us" },
            { Language.French, "fr" },
            { Language.Italian, "it" },
            { Language.German, "ge" },
            { Language.Spanish, "sp" },
            { Language.Portuguese, "pr" },
            { Language.Portuguese_Brazil, "br" },
            { Language.Russian, "ru" },
            { Language.Korean, "kr" },
            { Language.Chinese_Simplified, "chs" },
            { Language.Japanese, "ja" },
            { Language.Chinese_Traditional, "chs" }
        };

        /// <summary>
        /// Bit mask of allowed languages; for example English_UK | French is 1 | 4 = 5.
        /// </summary>
        [SerializeField]
        Language m_supportedLanguages;
        [SerializeField]
        Locale m_supportedLocales;
        [SerializeField]
        Language m_defaultLanguage = Language.English_US;
        [SerializeField]
        Locale m_defaultLocale = Locale.Other;
        [SerializeField]
        bool m_forceLanguage = false;
        [SerializeField]
        Language m_forcedLanguage = Language.English_US;
        [SerializeField]
        string[] m_stringOverrides;

        public Language CurrentLanguage { get { return m_language; } private set { m_language = value; } }
        public Locale CurrentLocale { get; private set; }

        /// <summary>
        /// The forced language is still checked against m_supportedLanguages and may be replaced by
        /// a fallback. The locale is left as it is, and strings reload only if HLLanguageStrings
        /// has registered.
        /// </summary>
        public void ForceCurrentLanguage(Language forcedLanguage)
        {
            m_forceLanguage = true;
            m_forcedLanguage = forcedLanguage;

            CurrentLanguage = CalculateLanguage();
            CurrentLanguage = ValidateSelectedLanguage( CurrentLanguage );

            if(HLLanguage.Strings != null)
            {
                HLLanguage.Strings.ReloadAll();
            }
        }

        public string GetExtension()
        {
            Language language = CurrentLanguage;
            string extension = LanguageExtensions[language];
            return extension;
        }

        /// <summary>
        /// Groups languages that share content: the listed European languages use one group, and
        /// both Chinese variants share another. Korean and Japanese use their own extension, and
        /// any other value returns an empty string.
        /// </summary>
        public string GetExtensionGroup()
        {
            string extensionGroup = string.Empty;
            Language language = CurrentLanguage;

            switch(language)
            {
                case Language.English_UK:
                case Language.English_US:
                case Language.French:
                case Language.Italian:
                case Language.German:
                case Language.Spanish:
                case Language.Portuguese:
                case Language.Portuguese_Brazil:
                case Language.Russian:
                    extensionGroup = "efigsr";
                    break;
                case Language.Chinese_Simplified:
                case Language.Chinese_Traditional:
                    extensionGroup = "chs";
                    break;
                case Language.Korean:
                case Language.Japanese:
                    extensionGroup = GetExtension();
                    break;
            }

            return extensionGroup;
        }

        /// <summary>
        /// The locale is calculated first, as CalculateLanguage reads it for English and
        /// Portuguese.
        /// </summary>
        void Awake()
        {
            // Registering here lets HLLanguageStrings.Start read CurrentLanguage, since Unity runs
            // Awake on scene objects before any Start.
            HLLanguage.State = this;

            CurrentLocale = CalculateLocale();
            CurrentLanguage = CalculateLanguage();

            CurrentLanguage = ValidateSelectedLanguage( CurrentLanguage );
            CurrentLocale = ValidateSelectedLocale( CurrentLocale );
        }

        /// <summary>
        /// Unity system languages outside the list fall back to English, which the locale then
        /// turns into English_UK or English_US. Example: system language Portuguese with locale
        /// Brazil gives Portuguese_Brazil, and with any other locale plain Portuguese.
        /// </summary>
        public Language CalculateLanguage()
        {
            if( m_forceLanguage )
            {
                return m_forcedLanguage;
            }

            SystemLanguage[] supportedSystemLanguages = new SystemLanguage[]{
                SystemLanguage.English,
                SystemLanguage.French,
                SystemLanguage.Italian,
                SystemLanguage.German,
                SystemLanguage.Spanish,
                SystemLanguage.Portuguese,
                SystemLanguage.Russian,
                SystemLanguage.Chinese,
                SystemLanguage.Japanese,
                SystemLanguage.Korean,
            };

            SystemLanguage playerLanguage = Application.systemLanguage;
            Locale playerLocale = CurrentLocale;
            SystemLanguage finalLanguage = SystemLanguage.English;

            //If we are on a supported language, it becomes our playerLanguage, 
            //otherwise we'll have the default English language kicking aroung
            for( int i = 0; i < supportedSystemLanguages.Length; ++i )
            {
                if( supportedSystemLanguages[ i ] == playerLanguage )
                {
                    finalLanguage = supportedSystemLanguages[ i ];
                    break;
                }
            }

            //Get our potentional Game Language!
            Language gameLanguage = GetGameLanguage( finalLanguage, playerLocale );

            return gameLanguage;
        }

        /// <summary>
        /// The integer from the Java side is cast straight to Locale with no range check; Awake
        /// validates it afterwards against m_supportedLocales.
        /// </summary>
        public Locale CalculateLocale()
        {
            int locale = HLSGetCurrentLocale();
            return (Locale)locale;
        }

        /// <summary>
        /// The English and Portuguese branches read the CurrentLocale property, so it must already
        /// be set. Chinese always maps to Chinese_Simplified, and unlisted languages map to
        /// English_UK.
        /// </summary>
        Language GetGameLanguage(SystemLanguage unityLanguage, Locale currentLocale)
        {
            Language gameLanguage = Language.English_UK;

            switch( unityLanguage )
            {
                case SystemLanguage.English:
                    if( CurrentLocale == Locale.US )
                    {
                        gameLanguage = Language.English_US;
                    }
                    else
                    {
                        gameLanguage = Language.English_UK;
                    }
                    break;
                case SystemLanguage.French:
                    gameLanguage = Language.French;
                    break;
                case SystemLanguage.Italian:
                    gameLanguage = Language.Italian;
                    break;
                case SystemLanguage.German:
                    gameLanguage = Language.German;
                    break;
                case SystemLanguage.Spanish:
                    gameLanguage = Language.Spanish;
                    break;
                case SystemLanguage.Portuguese:
                    if( CurrentLocale == Locale.Brazil )
                    {
                        gameLanguage = Language.Portuguese_Brazil;
                    }
                    else
                    {
                        gameLanguage = Language.Portuguese;
                    }
                    break;
                case SystemLanguage.Russian:
                    gameLanguage = Language.Russian;
                    break;
                case SystemLanguage.Korean:
                    gameLanguage = Language.Korean;
                    break;
                case SystemLanguage.Chinese:
                    gameLanguage = Language.Chinese_Simplified;
                    break;
                case SystemLanguage.Japanese:
                    gameLanguage = Language.Japanese;
                    break;
                default:
                    gameLanguage = Language.English_UK;
                    break;
            }

            return gameLanguage;
        }

        /// <summary>
        /// English and Portuguese variants try their sibling before the default, while every other
        /// single language goes straight to m_defaultLanguage when unsupported. Values matching no
        /// case, such as combined flags, pass through unchanged.
        /// </summary>
        Language ValidateSelectedLanguage(Language selectedLanguage)
        {
            switch(selectedLanguage)
            {
                case Language.English_UK:
                    selectedLanguage = CheckLanguageSupportFallThrough( Language.English_UK, Language.English_US );
                    break;
                case Language.English_US:
                    selectedLanguage = CheckLanguageSupportFallThrough( Language.English_US, Language.English_UK );
                    break;
                case Language.Portuguese:
                    selectedLanguage = CheckLanguageSupportFallThrough( Language.Portuguese, Language.Portuguese_Brazil );
                    break;
                case Language.Portuguese_Brazil:
                    selectedLanguage = CheckLanguageSupportFallThrough( Language.Portuguese_Brazil, Language.Portuguese );
                    break;
                case Language.French:
                case Language.Italian:
                case Language.German:
                case Language.Spanish:
                case Language.Russian:
                case Language.Korean:
                case Language.Chinese_Simplified:
                case Language.Japanese:
                case Language.Chinese_Traditional:
                    if( (m_supportedLanguages & selectedLanguage) != selectedLanguage )
                    {
                        selectedLanguage = m_defaultLanguage;
                    }
                    break;
                default:
                    break;
            }

            return selectedLanguage;
        }

        /// <summary>
        /// With supported locales US | Brazil (2 | 4 = 6), Japan (8) masks to 0, which differs from
        /// 8, so m_defaultLocale is used.
        /// </summary>
        Locale ValidateSelectedLocale( Locale selectedLocale )
        {
            if( (m_supportedLocales & selectedLocale ) != selectedLocale )
            {
                selectedLocale = m_defaultLocale;
            }

            return selectedLocale;
        }

        /// <summary>
        /// Example: mask English_US only (2) and initial English_UK (1). Here 2 &amp; 1 = 0, so the
        /// first choice fails, and 2 &amp; 2 = 2, so English_US is returned. If neither passes,
        /// m_defaultLanguage is returned without being checked against the mask.
        /// </summary>
        Language CheckLanguageSupportFallThrough( Language initialLanguage, Language secondaryLanguage )
        {
            if( (m_supportedLanguages & initialLanguage ) == initialLanguage )
            {
                return initialLanguage;
            }
            else if( (m_supportedLanguages & secondaryLanguage ) == secondaryLanguage )
            {
                return secondaryLanguage;
            }

            return m_defaultLanguage;
        }

        /// <summary>
        /// If creating the Java class throws AndroidJavaException, Other is returned; otherwise the
        /// result of the static GetCurrentLocale call is passed back as a raw int.
        /// </summary>
        int HLSGetCurrentLocale()
        {
            AndroidJavaClass JavaClassUnityPlayer = null;

            try
            {
                JavaClassUnityPlayer = new AndroidJavaClass( "com.dorbetor.sonicboomandroid.HLUtils" );
            }
            catch(AndroidJavaException)
            {
                //return default
                return (int)Locale.Other;
            }

            return JavaClassUnityPlayer.CallStatic<int>( "GetCurrentLocale" );
        }
    }
}

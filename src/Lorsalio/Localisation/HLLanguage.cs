/*
 * Static registry through which the localisation components find each other: HLLanguageState,
 * HLLanguageStrings and HLLanguageUtilities store themselves here from their Awake or Start.
 * FindLanguageBehaviour looks on a cached GameObject first, otherwise searches the scene, and
 * caches the found object's GameObject.
 */
using UnityEngine;

namespace Lorsalio.Localisation
{
    public class HLLanguage
    {
        static GameObject s_languageObject = null;
        public static HLLanguageState State { get; set; }
        public static HLLanguageStrings Strings { get; set; }
        public static HLLanguageUtilities Utilities { get; set; }

        static BehaviourType FindLanguageBehaviour<BehaviourType>() where BehaviourType : MonoBehaviour
        {
            BehaviourType behaviour = null;

            if(s_languageObject != null)
            {
                behaviour = s_languageObject.GetComponent<BehaviourType>();
            }

            if(behaviour == null)
            {
                behaviour = Object.FindObjectOfType( typeof( BehaviourType ) ) as BehaviourType;
                s_languageObject = behaviour.gameObject;
            }

            return behaviour;
        }
    }
}

/*
 * Tints an Image by character type. On enable it colours the Image on its own object using the
 * character that CharacterLoader reports for GetCharacterToLoad(1). Other code can call the static
 * Colourise directly.
 */
using UnityEngine;
using SonicDash.Constants;

namespace SonicDash.UI 
{
    public class TeamColouriser : MonoBehaviour
	{
         /// <summary>
         /// Shared static colours that are not readonly, so changing one affects every later
         /// Colourise call.
         /// </summary>
         public static Color s_sonicColour    = new Color(0.0f, 0.15686275f, 0.4627451f, 1.0f);      //BrightBlue
         public static Color s_tailsColour    = new Color(0.9529412f, 0.5686275f, 0.039215688f);     //Orange
         public static Color s_knucklesColour = new Color(0.8862745f, 0.0f, 0.30980393f);            //Red
         public static Color s_amyColour      = new Color(0.8666667f, 0.4f, 0.6313726f);             //Pink
         public static Color s_sticksColour   = new Color(0.2509804f, 0.4f, 0.09411765f);            //Green         

        public void OnEnable ()
	    {
            UnityEngine.UI.Image targetImage = base.gameObject.GetComponent<UnityEngine.UI.Image>();
            CharacterDefines.Type character = SonicDash.Player.CharacterLoader.Instance.GetCharacterToLoad(1);
            
            Colourise(targetImage, character);
        }

        /// <summary>
        /// Overwrites image.color for the given type, alpha included, and alpha is 1 for every
        /// listed colour. A type not listed falls back to the same colour as the first case.
        /// </summary>
        public static void Colourise(UnityEngine.UI.Image image, CharacterDefines.Type currentCharacter)
        {
            switch (currentCharacter)
            {
                case CharacterDefines.Type.Sonic:
                    image.color = s_sonicColour;
                    break;
                case CharacterDefines.Type.Tails:
                    image.color = s_tailsColour;
                    break;
                case CharacterDefines.Type.Knuckles:
                    image.color = s_knucklesColour;
                    break;
                case CharacterDefines.Type.Amy:
                    image.color = s_amyColour;
                    break;
                case CharacterDefines.Type.Sticks:
                    image.color = s_sticksColour;
                    break;
                default:
                    image.color = s_sonicColour;
                    break;
            }
        }
    }
}

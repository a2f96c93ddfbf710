/*
 * Holds a start and end colour per character, indexed by the enum's integer value, and writes the
 * matching pair into a Lorsalio.UI.Gradient. Each overload ends in the int version, which ignores
 * indexes at or beyond StartColours' length; the single-argument form uses the Gradient on the
 * same object.
 */
using UnityEngine;

namespace SonicDash.UI
{
    using Constants;
    using Utils;

    public class TeamColouriserGradient : MonoBehaviour
    {
        [SerializeField]
        private Color[] StartColours = new Color[EnumUtilities.GetCount<CharacterDefines.Type>()];

        [SerializeField]
        private Color[] EndColours = new Color[EnumUtilities.GetCount<CharacterDefines.Type>()];


        public void Colourise(CharacterDefines.Type character)
        {
            Lorsalio.UI.Gradient gradient = GetComponent<Lorsalio.UI.Gradient>();

            Colourise(gradient, (int)character);
        }

        public void Colourise(Lorsalio.UI.Gradient gradient, CharacterDefines.Type character)
        {
            Colourise(gradient, (int)character);
        }

        public void Colourise(Lorsalio.UI.Gradient gradient, int index)
        {
            if (index >= StartColours.Length)
                return;

            gradient.StartColour = StartColours[index];
            gradient.EndColour = EndColours[index];
        }
    }
}

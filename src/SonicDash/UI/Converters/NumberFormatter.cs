/*
 * Turns the referenced number into text each time Calculate runs, using the localisation utilities
 * when they exist.
 */
using Lorsalio.Localisation;
using UnityEngine;

namespace SonicDash.UI.Converters
{
    /// <summary>
    /// Formats a numeric property as localised text.
    /// </summary>
    [AddComponentMenu("Boom UI/Converters/Number Formatter")]
    public class NumberFormatter : ValueConverter<string>
    {
        [SerializeField] PropertyReference m_numberInput = null;
        [SerializeField] int m_decimalPlaces = 0;

        public override string Calculate()
        {
            if(m_numberInput.isValid == true)
            {
                if(HLLanguage.Utilities == null)
                {
                    return m_numberInput.Get().ToString();
                }

                // The value is cast to int and then widened to long for formatting, so it cannot
                // go beyond the int range; an invalid reference gives an empty string.
                return HLLanguage.Utilities.FormatNumber((long)((int)m_numberInput.Get()), m_decimalPlaces);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}

/*
 * Formats numbers with the group and decimal separators of the current language, read as localised
 * strings from HLLanguage.Strings. The formatter is built lazily on first use from a copy of the
 * invariant culture's number format, and kept once both strings are found. Until then, numbers
 * fall back to plain ToString.
 */
using System.Globalization;
using UnityEngine;

namespace Lorsalio.Localisation
{
    public class HLLanguageUtilities : MonoBehaviour
    {
        //Number formatting
        [SerializeField]
        string m_separatorStringFile;
        [SerializeField]
        string m_separatorStringID;
        [SerializeField]
        string m_decimalSeparatorStringID;

        NumberFormatInfo m_numberFormatter;

        public string FormatNumber( long numberToFormat )
        {
            return FormatNumber( numberToFormat, 0 );
        }

        public string FormatNumber(long numberToFormat, int decimalPlaces)
        {
            if(m_numberFormatter == null)
            {
                InitialiseNumberFormatter();
            }
            
            // Still null means the separator strings were not available, so this call uses default
            // formatting and the next call tries again.
            if(m_numberFormatter == null)
            {
                return numberToFormat.ToString();
            }

            // Produces the standard N format. For example, 1234567 with two decimal places, group
            // separator "." and decimal separator "," gives 1.234.567,00.
            string format = string.Format( "n{0}", decimalPlaces );

            string String = numberToFormat.ToString(format, m_numberFormatter);

            return String;
        }



        public string FormatNumber(double numberToFormat)
        {
            return FormatNumber( numberToFormat, 0 );
        }

        public string FormatNumber(double numberToFormat, int decimalPlaces)
        {
            if(m_numberFormatter == null)
            {
                InitialiseNumberFormatter();
            }
            
            if(m_numberFormatter == null)
            {
                return numberToFormat.ToString();
            }

            string format = string.Format( "n{0}", decimalPlaces );

            string String = numberToFormat.ToString(format, m_numberFormatter);

            return String;
        }

        void Start()
        {
            HLLanguage.Utilities = this;            
        }

        void InitialiseNumberFormatter()
        {
            // Cloning gives a writable copy, since the invariant culture's own NumberFormatInfo is
            // read-only.
            m_numberFormatter = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            
            // HLLanguage.Strings must already be registered when this runs.
            string separator       = HLLanguage.Strings.GetString(m_separatorStringID);
            string decimalSeparator= HLLanguage.Strings.GetString(m_decimalSeparatorStringID);

            if(separator == null || decimalSeparator == null)
            {
                // Strings not available yet, so build the formatter on a later call.
                m_numberFormatter = null;
                return;
            }
            
            // A string value of * stands for a space, in both separators.
            if(separator == "*")
            {
                separator = " ";
            }

            if(decimalSeparator == "*")
            {
                decimalSeparator = " ";
            }
            
            m_numberFormatter.NumberGroupSeparator   = separator;
            m_numberFormatter.NumberDecimalSeparator = decimalSeparator;
        }
    }
}

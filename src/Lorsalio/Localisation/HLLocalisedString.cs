using UnityEngine;
using UnityEngine.UI;

namespace Lorsalio.Localisation
{
    /// <summary>
    /// Shows the text of a LanguageStringIdentifier, filled in with format arguments, in the Text
    /// on the same object.
    /// </summary>
    public class HLLocalisedString : MonoBehaviour
    {
        [SerializeField]
        LanguageStringIdentifier m_stringID;

        object[] m_formatArguments = new object[0];

        bool m_started;

        /// <summary>
        /// Setting the identifier shows its text with the current format arguments.
        /// </summary>
        public LanguageStringIdentifier StringID
        {
            get { return m_stringID; }
            set
            {
                m_stringID = value;
                if ( m_started )
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Shows the text filled in with the arguments now.
        /// </summary>
        public void FormatString( params object[] args )
        {
            m_formatArguments = args;
            Refresh();
        }

        /// <summary>
        /// Keeps the arguments for the text shown at Start (and on later refreshes).
        /// </summary>
        public void FormatStringOnStart( params object[] args )
        {
            m_formatArguments = args;
        }

        void Start()
        {
            m_started = true;
            Refresh();
        }

        void Refresh()
        {
            Text text = GetComponent<Text>();
            string format = HLLanguage.Strings != null ? HLLanguage.Strings.GetString( m_stringID ) : null;
            if ( text == null || format == null )
            {
                return;
            }

            text.text = m_formatArguments.Length > 0 ? string.Format( format, m_formatArguments ) : format;
        }
    }
}

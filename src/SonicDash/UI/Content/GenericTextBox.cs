using UnityEngine;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// Content adapter used to launch a generic text box 
    /// It is anticipated that this will have limited use in commercial build
    /// </summary>
    public class GenericTextBox : OverlayPage
    {

        [SerializeField]
        private PropertyReference m_textProperty;

        public void SetText(string text)
        {
            // Throws if the text property reference was not assigned in the scene.
            m_textProperty.Set(text);
        }

    } // class

} // namespace

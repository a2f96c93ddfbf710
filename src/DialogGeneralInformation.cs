/*
 * Holds the text and callback for a general information dialog. A caller fills a DisplayProperties
 * with localisation IDs and assigns it to Properties. That setter resolves each ID to display text
 * and replaces the callback and the button flags. PrepareToShow then shows the confirmation area
 * only when there is confirmation text. Confirm runs whichever callback was given last, through
 * either Properties or ConfirmCallback.
 */
using Lorsalio.Localisation;
using UnityEngine;

public class DialogGeneralInformation : MonoBehaviour {
    public delegate void ConfirmOperation();

    /// <summary>
    /// Bundle of localisation IDs, the confirm callback and two button flags, handed to Properties;
    /// both flags default to enabled.
    /// </summary>
    public class DisplayProperties {
        public ConfirmOperation                     m_confirmationCallback;
        public LanguageStringIdentifier             m_titleID, m_negativeButtonLabelID, m_positiveButtonLabelID,
                                                    m_informationLabelID, m_confirmationLabelID;
        public bool                                 m_negativeButtonEnabled = true, m_closeButtonEnabled = true;
    }

    /// <summary>
    /// Callback run by Confirm; when it is null, confirming does nothing.
    /// </summary>
    private ConfirmOperation                        m_confirmCallback;

    [SerializeField]
    private GameObject                              m_confirmationContent;
    [HideInInspector]
    [DefaultPropertyValue("Dialog Title")]
    public string                                   m_title = string.Empty;
    [HideInInspector]
    [DefaultPropertyValue("NEGATIVE")]
    public string                                   m_negativeButtonLabel = string.Empty;
    [HideInInspector]
    [DefaultPropertyValue("POSITIVE")]
    public string                                   m_posItiveButtonLabel = string.Empty;
    [HideInInspector]
    [DefaultPropertyValue("Send the text that you want to display to this game object.")]
    public string                                   m_informationLabel = string.Empty;
    [HideInInspector]
    [DefaultPropertyValue("Do you want the thing we're offering?")]
    public string                                   m_confirmationLabel = string.Empty;
    [DefaultPropertyValue(true)]
    [HideInInspector]
    public bool                                     m_negativeButtonEnabled = true;
    [HideInInspector]
    [DefaultPropertyValue(true)]
    public bool                                     m_closeButtonEnabled = true;

    /// <summary>
    /// Write-only setter. Every text field is overwritten with localised strings, so any value set
    /// earlier through Title or the label properties is lost. A null value throws
    /// NullReferenceException.
    /// </summary>
    public DisplayProperties                        Properties
    {
        set
        {
            m_confirmCallback           = value.m_confirmationCallback;
            m_title                     = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_titleID);
            m_informationLabel          = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_informationLabelID);
            m_confirmationLabel         = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_confirmationLabelID);
            m_negativeButtonLabel       = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_negativeButtonLabelID);
            m_posItiveButtonLabel       = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_positiveButtonLabelID);
            m_negativeButtonEnabled     = value.m_negativeButtonEnabled;
            m_closeButtonEnabled        = value.m_closeButtonEnabled;
        }
    }

    /// <summary>
    /// Call this after Properties is assigned, because the check reads the resolved confirmation
    /// text; when no content object is assigned, nothing changes.
    /// </summary>
    public void PrepareToShow() {
        if (m_confirmationContent != null) {
            m_confirmationContent.SetActive(m_confirmationLabel != string.Empty);
        }
    }

    public ConfirmOperation                         ConfirmCallback
    {
        set { m_confirmCallback = value; }
    }

    public string                                   Title
    {
        get { return m_title; }
        set { m_title = value; }
    }

    public string                                   NegativeButtonLabel
    {
        get { return m_negativeButtonLabel; }
        set { m_negativeButtonLabel = value; }
    }

    public string                                   PositiveButtonLabel
    {
        get { return m_posItiveButtonLabel; }
        set { m_posItiveButtonLabel = value; }
    }

    /// <summary>
    /// Invokes the stored callback if one is set; otherwise it returns without effect.
    /// </summary>
    public void                                     Confirm() {
        if (m_confirmCallback != null) m_confirmCallback();
    }

    public bool                                     NegativeButtonEnabled {
        get { return m_negativeButtonEnabled; }
        set { m_negativeButtonEnabled = value; }
    }

    public bool                                     CloseButtonEnabled {
        get { return m_closeButtonEnabled; }
        set { m_closeButtonEnabled = value; }
    }
}

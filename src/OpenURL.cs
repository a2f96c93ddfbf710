using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attach to button for easy launch of corresponding website.
/// If using the Unity editor, set the Url.
/// Alternatively, LaunchLink() can be called when required.
/// </summary>
public class OpenURL : MonoBehaviour
{
    [SerializeField] string url = string.Empty;
    
    
    public void LaunchLink()
    {
        // The inspector string is passed to the platform unchanged, with no checks.
        Application.OpenURL(url);
    }
}

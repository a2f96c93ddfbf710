/*
 * Score text set by ComboOverlay; Deactivate hides the label's GameObject.
 */
using UnityEngine;

public class ComboScoreLabel : MonoBehaviour
{
    [DefaultPropertyValue("2001")]
    public string Score { get; set; }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}

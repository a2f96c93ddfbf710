/*
 * Distance text holder reachable as a MonoSingleton; Deactivate hides its own GameObject.
 */
using UnityEngine;

public class DistanceRunLabel : MonoSingleton<DistanceRunLabel>
{
    [DefaultPropertyValue("9999km")]
    public string Distance { get; set; }
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}

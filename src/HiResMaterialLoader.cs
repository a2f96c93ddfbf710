/*
 * A MonoBehaviour whose Awake and Update methods do nothing.
 */
using UnityEngine;

public class HiResMaterialLoader : MonoBehaviour 
{	
	private void Awake()
	{
	}
	
	private void Update() 
	{}
}

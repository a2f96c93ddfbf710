/*
 * Awake creates a private solid-colour material, so it must run before SetMaterialColour, which
 * tints that material and assigns it to this object's renderer.
 */
using SonicDash.Sprites;
using UnityEngine;

public class SpriteDebugRender : MonoBehaviour
{
	private Material m_debugMaterial;

	private void Awake()
	{
		m_debugMaterial = new Material( Shader.Find( "Sonic Dash 2/SolidColour" ) );
	}

	public void SetMaterialColour( Color color )
	{
		m_debugMaterial.color = color;

		renderer.material = m_debugMaterial;
	}
}

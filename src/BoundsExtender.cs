using UnityEngine;

/// <summary>
/// A utlity for adding a buffer to a prefab's mesh.
/// Let the manager process the extensions for the sake of performance.
/// </summary>
public class BoundsExtender : MonoBehaviour 
{
	public Vector3 m_boundsExtension = new Vector3(0, 0, 0);

	public BoundsExtender()
	{
	}

	void Start () 
	{
		// Without track-bend shader support, meshes keep their original bounds and nothing is
		// queued.
		if(!SonicDash.SupportedFeatures.IsFeatureSupported(SonicDash.SupportedFeatures.FeatureType.TrackBendShader))
			return;

		BoundsExtenderManager.Instance.AddExtender(this);
	}

	public void ExtendBounds()
	{
		// Requires a MeshFilter on the same object.
		Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
		if(mesh != null)
		{
			Bounds originalBounds = mesh.bounds;
			Bounds extendedBounds = new Bounds();

			// Halved because it is applied to both min and max, so the total size grows by exactly
			// m_boundsExtension. An extension of (2,0,4) widens x by 2 and z by 4.
			Vector3 boundsExtension = m_boundsExtension / 2.0f;
			Vector3 extendedMin = new Vector3(originalBounds.min.x - boundsExtension.x, originalBounds.min.y - boundsExtension.y, originalBounds.min.z - boundsExtension.z);
			Vector3 extendedMax = new Vector3(originalBounds.max.x + boundsExtension.x, originalBounds.max.y + boundsExtension.y, originalBounds.max.z + boundsExtension.z);

			extendedBounds.SetMinMax(extendedMin, extendedMax);

			// Changes the shared mesh, so every object using it gets the larger bounds, and
			// repeated calls keep growing them.
			mesh.bounds = extendedBounds;
		}
	}
}

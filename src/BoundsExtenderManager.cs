using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs through the mesh extensions on load.
/// </summary>
public class BoundsExtenderManager : MonoSingleton<BoundsExtenderManager> 
{
	// The queue is created with the manager, so AddExtender may run before the manager's Start.
	public Queue<BoundsExtender> m_pendingExtenders = new Queue<BoundsExtender>();
	public int m_numberToProcess = 10;

	public BoundsExtenderManager()
	{
	}

	// In our preloading world, we cannot afford any significant performance drain :>
	public void AddExtender(BoundsExtender extender)
	{
		m_pendingExtenders.Enqueue(extender);
	}

	protected void Update()
	{
		if (m_pendingExtenders.Count == 0)
			return;

		// Caps work per frame. For example, 25 queued at 10 per frame take three frames.
		int numberToProcess = System.Math.Min(m_pendingExtenders.Count, m_numberToProcess);

		for(int i=0;i<numberToProcess;i++)
		{
			BoundsExtender target = m_pendingExtenders.Dequeue();
			target.ExtendBounds();
		}
	}
}

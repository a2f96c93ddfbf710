/*
 * ScriptableObject holding a serialized list of file names, with an exact-match lookup over them.
 */
using UnityEngine;
using System.Collections.Generic;

// This is a list of assets to download.
public class ResourceList : ScriptableObject
{
	[SerializeField]
	private List<string> m_items = new List<string>();

	public bool Exists(string filename)
	{
		for (int i = 0; i < m_items.Count; i++)
		{
			if (m_items[i].Equals(filename))
			{
				return true;
			}
		}
		return false;
	}

	public List<string> Items
	{
		get
		{
			// Returns the list itself, so changes made by callers alter the asset's data.
			return m_items;
		}
	}
}

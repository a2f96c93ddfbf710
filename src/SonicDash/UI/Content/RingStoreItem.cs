/*
 * Holds inspector-set data for one ring store entry: a product id that code may also change, and
 * an image and description that code can only read.
 */
using UnityEngine;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// Represents a Ring Store Item
	/// </summary>
	public class RingStoreItem : MonoBehaviour
	{
		[SerializeField]
		private string m_productId;
		[SerializeField]
		private Sprite m_productImage;
		[SerializeField]
		private string m_productDescription;
		
		// Properties
		public string ProductId{ get{return m_productId;} set{m_productId = value;}}
		public Sprite ProductImage{ get{return m_productImage;} }
		public string ProductDescription{ get{return m_productDescription;} }
	}
}

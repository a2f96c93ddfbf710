namespace SonicDash.Sprites
{
	using UnityEngine;
	
	/// ConsumableSprite
	/// A sprite that doesn't have any data on the actual object
	public class ConsumableSprite : Sprite
	{
		
		[SerializeField]
		private UnityEngine.Sprite m_displayImage;
		
		[SerializeField]
		private UnityEngine.Sprite m_buttonImage;

		[SerializeField]
		private int m_SpriteRank;

		#region Properties
		
		/// How is the sprite show in the ui?
		public UnityEngine.Sprite DisplayImage { get { return m_displayImage; } }
		
		/// Image for the button in the UI; effect status, etc
		public UnityEngine.Sprite ButtonImage { get { return m_buttonImage; } }
		
		/// What is the breakdown rank of the sprite
		public int Rank { get { return m_SpriteRank; } }

		#endregion Properties
	}
}

/*
 * Loads a ScriptableObject from Resources at "Assets/" plus the type's full name, namespace
 * included. Outside play mode Load returns default(T), which is null.
 */
using UnityEngine;

namespace SonicDash.Utils 
{
	public class Assets
	{	
		static string AssetResourcePath = "Assets";
		
		public static T Load< T >() where T : ScriptableObject
		{
			T asset = default( T );
			
			if( Application.isPlaying )
			{
				string resPath = GetResourcePath< T >();
				asset = Resources.Load( resPath, typeof( ScriptableObject ) ) as T;
			}
			else
			{
			}			
			
			return asset;
		}
		
		public static string GetResourcePath< T >() where T : ScriptableObject
		{
			return string.Format( "{0}/{1}", AssetResourcePath, typeof( T ).ToString() );
		}
	}
}

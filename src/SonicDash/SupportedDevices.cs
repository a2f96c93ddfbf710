using System;
using SonicDash;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SonicDash
{
	// This tells us what device type we're running on.  On Android the type is judged
	// from the memory size and the graphics shader level.
	public class SupportedDevices : MonoSingleton<SupportedDevices>
	{
		public static Type getCurrentDeviceType()
		{
            return DetectAndroidType();
		}
		
		private static Type DetectAndroidType()
		{
            // System plus graphics memory in MB, so 1024 + 512 = 1536 still counts as low. A
            // shader level of 20 or less is low, and 21 to 30 is mid.
            int ram = SystemInfo.systemMemorySize + SystemInfo.graphicsMemorySize;
            int shader = SystemInfo.graphicsShaderLevel;

            if (ram <= 1536 || shader <= 20)
            {
                return Type.AndroidLo;
            }
            else if (shader <= 30)
            {
                return Type.AndroidMid;
            }
            else
            {
                return Type.AndroidHi;
            }
		}
		
		[SerializeField]
		private Type m_testAsDevice = Type.iPhone6Plus;
		
		// The device types we distinguish.
		public enum Type
		{
			iUnsupported,
			
			iPhone4,
			iPad2,
			iPadMini1,
			
			iPhone4S,
			iPad3,
			iPhone5,
			iPod5,
			
			iPad4,
			iPadAir,
			iPadMini2,
			
			iPhone5S,
			iPhone5C,
			iPhone6,
			iPhone6Plus,
			
			iFuture,

			AndroidHi,
			AndroidMid,
			AndroidLo
		}
	}
}

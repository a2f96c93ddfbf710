// Stand-in for UnityEngine.SystemInfo and Screen (the engine is not available here): this desktop
// machine's figures, a stable device id, and a phone-sized portrait screen.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        /// <summary>
        /// graphicsMemorySize and graphicsShaderLevel are settable fixed values here; in Unity both
        /// are read-only and come from the actual graphics device.
        /// </summary>
        public static int graphicsMemorySize { get; set; } = 1024;
        public static int graphicsShaderLevel { get; set; } = 30;
        public static int processorCount { get { return Environment.ProcessorCount; } }
    }

    public static class Screen
    {
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static float dpi { get; set; } = 320f;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; }
    }
}

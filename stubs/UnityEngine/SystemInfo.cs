// Stand-in for the Unity engine (UnityEngine.SystemInfo): device facts of this machine (its null
// graphics device takes shadows, as the game's phones do, and draws nothing); the device id is a
// random id kept in a file under Application.persistentDataPath, so it is stable there.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public sealed class SystemInfo
    {
        internal const string DeviceIdFile = "device-id";

        static string s_IdPath, s_Id;

        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, DeviceIdFile);
                if (s_Id != null && s_IdPath == path) return s_Id;
                string id = null;
                try
                {
                    if (File.Exists(path)) id = File.ReadAllText(path).Trim();
                    if (string.IsNullOrEmpty(id))
                    {
                        id = Guid.NewGuid().ToString("N");
                        File.WriteAllText(path, id);
                    }
                }
                catch (Exception)
                {
                    id ??= Guid.NewGuid().ToString("N");
                }
                s_Id = id;
                s_IdPath = path;
                return id;
            }
        }

        internal static void ResetCache() { s_Id = null; s_IdPath = null; }

        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "Unity Stand-in";
        public static int graphicsDeviceID => 0;
        public static int graphicsMemorySize => 256;
        public static int maxTextureSize => 4096;
        public static bool supportsImageEffects => false;
        public static bool supportsRenderTextures => false;
        public static bool supportsShadows => true;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => false;
    }

    public enum DeviceType { Desktop = 3 }
}

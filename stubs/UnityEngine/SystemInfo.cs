// Stand-in for the Unity engine (UnityEngine): SystemInfo, answered from this machine where it can be known.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>Memory available to this process, in megabytes.</summary>
        public static int systemMemorySize
        {
            get
            {
                // Unity reports installed physical RAM. This reports the GC's available-memory
                // figure instead, which a container memory limit can lower.
                long bytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
                return (int)Math.Min(int.MaxValue, bytes / (1024L * 1024L));
            }
        }

        /// <summary>Dedicated video memory in megabytes when the OS reports it (Linux DRM), else 0.</summary>
        public static int graphicsMemorySize
        {
            get
            {
                try
                {
                    // Unity reports this on every platform. Here only a Linux card that exposes
                    // mem_info_vram_total gives a value; otherwise the result is 0.
                    if (Directory.Exists("/sys/class/drm"))
                        foreach (string d in Directory.GetDirectories("/sys/class/drm", "card*"))
                        {
                            string f = Path.Combine(d, "device", "mem_info_vram_total");
                            if (File.Exists(f)) return (int)(long.Parse(File.ReadAllText(f).Trim()) / (1024L * 1024L));
                        }
                }
                catch (Exception) { }
                return 0;
            }
        }

        public static string deviceModel { get { return Environment.MachineName; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return ""; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsShaderLevel { get { return 30; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsVibration { get { return false; } }
        public static bool supportsImageEffects { get { return false; } }
        public static bool supportsRenderTextures { get { return false; } }
        public static int maxTextureSize { get { return 4096; } }

        /// <summary>A stable hash of this machine and user.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (SHA1 sha = SHA1.Create())
                {
                    // Unity on desktop hashes hardware identifiers. This hashes only the machine
                    // and user names, so renaming either one changes the result.
                    byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in h) sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }
        }
    }
}

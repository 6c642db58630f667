// Stand-in for the Unity engine (UnityEngine): AssetBundleManifest, Hash128 and Caching; no bundles are cached here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        uint m_u32_0, m_u32_1, m_u32_2, m_u32_3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            m_u32_0 = u32_0; m_u32_1 = u32_1; m_u32_2 = u32_2; m_u32_3 = u32_3;
        }

        static string Hex(uint v)
        {
            // Unity prints each 32-bit part byte by byte, least significant first.
            return ((byte)v).ToString("x2") + ((byte)(v >> 8)).ToString("x2") + ((byte)(v >> 16)).ToString("x2") + ((byte)(v >> 24)).ToString("x2");
        }

        public override string ToString() { return Hex(m_u32_0) + Hex(m_u32_1) + Hex(m_u32_2) + Hex(m_u32_3); }

        public static Hash128 Parse(string hashString)
        {
            uint[] p = new uint[4];
            string s = (hashString ?? "").PadRight(32, '0');
            for (int i = 0; i < 4; i++)
            {
                uint v = 0;
                for (int b = 0; b < 4; b++)
                {
                    byte by;
                    byte.TryParse(s.Substring(i * 8 + b * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out by);
                    v |= (uint)by << (8 * b);
                }
                p[i] = v;
            }
            return new Hash128(p[0], p[1], p[2], p[3]);
        }

        public bool Equals(Hash128 other) { return m_u32_0 == other.m_u32_0 && m_u32_1 == other.m_u32_1 && m_u32_2 == other.m_u32_2 && m_u32_3 == other.m_u32_3; }
        public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }
        public override int GetHashCode() { return (int)(m_u32_0 ^ m_u32_1 ^ m_u32_2 ^ m_u32_3); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
    }

    public class AssetBundleManifest : Object
    {
        // Bundle names with their hashes; empty unless the host's manifest lists some.
        internal readonly Dictionary<string, Hash128> m_Bundles = new Dictionary<string, Hash128>();

        internal AssetBundleManifest() { }

        public string[] GetAllAssetBundles()
        {
            List<string> l = new List<string>(m_Bundles.Keys);
            l.Sort(StringComparer.Ordinal);
            return l.ToArray();
        }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            Hash128 h;
            return assetBundleName != null && m_Bundles.TryGetValue(assetBundleName, out h) ? h : new Hash128();
        }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }

        // The cache lives under persistentDataPath/UnityCache, as the game's own cache tools expect.
        public static bool CleanCache()
        {
            string path = Path.Combine(Application.persistentDataPath, "UnityCache");
            if (Directory.Exists(path)) Directory.Delete(path, true);
            return true;
        }
    }
}

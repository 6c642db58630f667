using System;

namespace Util
{
    /// <summary>
    /// Smooth coherent 3D gradient noise (Perlin's improved noise), mapped to 0..1. Nearby inputs
    /// give nearby values, whole-number lattice points give 0.5, and the pattern repeats every 256
    /// units. The permutation is a fixed shuffle, so the same input always gives the same value.
    /// </summary>
    public static class Noise
    {
        private const int Size = 256;
        private static readonly int[] perm = BuildPermutation(1);

        private static int[] BuildPermutation(int seed)
        {
            int[] p = new int[Size];
            for (int i = 0; i < Size; i++)
            {
                p[i] = i;
            }
            Random random = new Random(seed);
            for (int i = Size - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int t = p[i];
                p[i] = p[j];
                p[j] = t;
            }
            int[] doubled = new int[Size * 2];
            for (int i = 0; i < Size * 2; i++)
            {
                doubled[i] = p[i % Size];
            }
            return doubled;
        }

        public static float GetNoise(float x, float y, float z)
        {
            int xi = (int)Math.Floor(x) & (Size - 1);
            int yi = (int)Math.Floor(y) & (Size - 1);
            int zi = (int)Math.Floor(z) & (Size - 1);
            float xf = x - (float)Math.Floor(x);
            float yf = y - (float)Math.Floor(y);
            float zf = z - (float)Math.Floor(z);

            float u = Fade(xf);
            float v = Fade(yf);
            float w = Fade(zf);

            int a = perm[xi] + yi;
            int aa = perm[a] + zi;
            int ab = perm[a + 1] + zi;
            int b = perm[xi + 1] + yi;
            int ba = perm[b] + zi;
            int bb = perm[b + 1] + zi;

            float value = Lerp(w,
                Lerp(v,
                    Lerp(u, Grad(perm[aa], xf, yf, zf), Grad(perm[ba], xf - 1, yf, zf)),
                    Lerp(u, Grad(perm[ab], xf, yf - 1, zf), Grad(perm[bb], xf - 1, yf - 1, zf))),
                Lerp(v,
                    Lerp(u, Grad(perm[aa + 1], xf, yf, zf - 1), Grad(perm[ba + 1], xf - 1, yf, zf - 1)),
                    Lerp(u, Grad(perm[ab + 1], xf, yf - 1, zf - 1), Grad(perm[bb + 1], xf - 1, yf - 1, zf - 1))));

            // The gradient noise lies in about -1..1.
            float mapped = (value + 1f) * 0.5f;
            return mapped < 0f ? 0f : (mapped > 1f ? 1f : mapped);
        }

        private static float Fade(float t)
        {
            return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        private static float Lerp(float t, float a, float b)
        {
            return a + t * (b - a);
        }

        /// <summary>Dot product with one of 12 edge directions of a cube, picked by the hash.</summary>
        private static float Grad(int hash, float x, float y, float z)
        {
            int h = hash & 15;
            float u = h < 8 ? x : y;
            float v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }
    }
}

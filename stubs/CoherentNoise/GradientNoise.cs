// Stand-in for the CoherentNoise library (CoherentNoise.Generation.GradientNoise): seeded Perlin-style gradient noise,
// sampled by the fractal, Voronoi and displacement generators.
using System;

namespace CoherentNoise.Generation
{
    /// <summary>
    /// Seeded 3D gradient noise: a pseudo-random gradient at each integer lattice point, blended with a quintic fade.
    /// Values lie roughly in [-1, 1] and are 0 at lattice points. Works in double precision so large coordinates
    /// (vertex x 370) keep their fine detail.
    /// </summary>
    internal static class GradientNoise
    {
        // The 12 edge directions of a cube, as in improved Perlin noise.
        private static readonly int[] s_Gradients =
        {
            1, 1, 0,  -1, 1, 0,  1, -1, 0,  -1, -1, 0,
            1, 0, 1,  -1, 0, 1,  1, 0, -1,  -1, 0, -1,
            0, 1, 1,  0, -1, 1,  0, 1, -1,  0, -1, -1
        };

        internal static int Hash(int seed, long x, long y, long z)
        {
            unchecked
            {
                uint h = (uint)seed * 0x27d4eb2dU;
                h ^= (uint)x * 0x8da6b343U;
                h ^= (uint)y * 0xd8163841U;
                h ^= (uint)z * 0xcb1ab31fU;
                h ^= h >> 15;
                h *= 0x2c1b3c6dU;
                h ^= h >> 12;
                h *= 0x297a2d39U;
                h ^= h >> 15;
                return (int)(h & 0x7fffffff);
            }
        }

        private static double Corner(int seed, long ix, long iy, long iz, double fx, double fy, double fz)
        {
            int g = (Hash(seed, ix, iy, iz) % 12) * 3;
            return s_Gradients[g] * fx + s_Gradients[g + 1] * fy + s_Gradients[g + 2] * fz;
        }

        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        /// <summary>Gradient noise at (x, y, z) for the given seed.</summary>
        public static double Sample(int seed, double x, double y, double z)
        {
            double flx = Math.Floor(x), fly = Math.Floor(y), flz = Math.Floor(z);
            long ix = (long)flx, iy = (long)fly, iz = (long)flz;
            double fx = x - flx, fy = y - fly, fz = z - flz;
            double u = Fade(fx), v = Fade(fy), w = Fade(fz);

            double x00 = Lerp(Corner(seed, ix, iy, iz, fx, fy, fz), Corner(seed, ix + 1, iy, iz, fx - 1, fy, fz), u);
            double x10 = Lerp(Corner(seed, ix, iy + 1, iz, fx, fy - 1, fz), Corner(seed, ix + 1, iy + 1, iz, fx - 1, fy - 1, fz), u);
            double x01 = Lerp(Corner(seed, ix, iy, iz + 1, fx, fy, fz - 1), Corner(seed, ix + 1, iy, iz + 1, fx - 1, fy, fz - 1), u);
            double x11 = Lerp(Corner(seed, ix, iy + 1, iz + 1, fx, fy - 1, fz - 1), Corner(seed, ix + 1, iy + 1, iz + 1, fx - 1, fy - 1, fz - 1), u);
            double value = Lerp(Lerp(x00, x10, v), Lerp(x01, x11, v), w);
            // The raw range of 3D gradient noise is about [-1.04, 1.04]; clamp keeps it inside [-1, 1].
            if (value > 1.0) value = 1.0;
            if (value < -1.0) value = -1.0;
            return value;
        }

        /// <summary>A pseudo-random value in [0, 1) for a lattice cell, used for Voronoi feature points.</summary>
        internal static double CellRandom(int seed, long x, long y, long z, int channel)
        {
            return Hash(seed + channel * 7919, x, y, z) / 2147483648.0;
        }
    }
}

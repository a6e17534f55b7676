// Stand-in for the CoherentNoise library (CoherentNoise.Generation.Voronoi: VoronoiPits, VoronoiValleys): cellular noise.
using System;

namespace CoherentNoise.Generation.Voronoi
{
    /// <summary>
    /// Cellular noise with one seeded feature point per unit cell (after scaling by Frequency). Computes the nearest
    /// (F1) and second nearest (F2) feature distances; subclasses pick the value.
    /// </summary>
    public abstract class VoronoiBase : Generator
    {
        private readonly int m_Seed;

        public float Frequency { get; set; }

        protected VoronoiBase(int seed)
        {
            m_Seed = seed;
            Frequency = 1f;
        }

        protected abstract float Combine(double f1, double f2);

        public override float GetValue(float x, float y, float z)
        {
            double px = x * (double)Frequency, py = y * (double)Frequency, pz = z * (double)Frequency;
            long cx = (long)Math.Floor(px), cy = (long)Math.Floor(py), cz = (long)Math.Floor(pz);
            double f1 = double.MaxValue, f2 = double.MaxValue;
            for (long dx = -1; dx <= 1; dx++)
            {
                for (long dy = -1; dy <= 1; dy++)
                {
                    for (long dz = -1; dz <= 1; dz++)
                    {
                        long ix = cx + dx, iy = cy + dy, iz = cz + dz;
                        // Feature point of this cell, relative to the sample point (small numbers even far from origin).
                        double fx = (ix - cx) + GradientNoise.CellRandom(m_Seed, ix, iy, iz, 0) - (px - cx);
                        double fy = (iy - cy) + GradientNoise.CellRandom(m_Seed, ix, iy, iz, 1) - (py - cy);
                        double fz = (iz - cz) + GradientNoise.CellRandom(m_Seed, ix, iy, iz, 2) - (pz - cz);
                        double d = Math.Sqrt(fx * fx + fy * fy + fz * fz);
                        if (d < f1)
                        {
                            f2 = f1;
                            f1 = d;
                        }
                        else if (d < f2)
                        {
                            f2 = d;
                        }
                    }
                }
            }
            return Combine(f1, f2);
        }
    }

    /// <summary>Distance to the nearest feature point: round pits around each feature point.</summary>
    public class VoronoiPits : VoronoiBase
    {
        public VoronoiPits(int seed) : base(seed)
        {
        }

        protected override float Combine(double f1, double f2)
        {
            return (float)f1;
        }
    }

    /// <summary>F2 - F1: zero along the cell borders, so valleys run between the cells.</summary>
    public class VoronoiValleys : VoronoiBase
    {
        public VoronoiValleys(int seed) : base(seed)
        {
        }

        protected override float Combine(double f1, double f2)
        {
            return (float)(f2 - f1);
        }
    }
}

// Stand-in for the CoherentNoise library (CoherentNoise.NoiseEx): extension methods that wrap a generator to modify its input or output.
using System;
using CoherentNoise.Generation;
using CoherentNoise.Generation.Displacement;
using UnityEngine;

namespace CoherentNoise
{
    public static class NoiseEx
    {
        /// <summary>A generator that applies a function to another generator's value.</summary>
        private class OutputModifier : Generator
        {
            private readonly Generator m_Source;
            private readonly Func<float, float> m_Modifier;

            public OutputModifier(Generator source, Func<float, float> modifier)
            {
                m_Source = source;
                m_Modifier = modifier;
            }

            public override float GetValue(float x, float y, float z)
            {
                return m_Modifier(m_Source.GetValue(x, y, z));
            }
        }

        /// <summary>
        /// Displaces the input point by three seeded gradient noise fields sampled at point x frequency, scaled by
        /// power, before sampling the source. Power 0 returns the source unchanged.
        /// </summary>
        public static Generator Turbulence(this Generator source, float frequency, float power, int seed)
        {
            if (power == 0f)
            {
                return source;
            }
            return new Perturb(source, delegate (Vector3 v)
            {
                double x = v.x * (double)frequency, y = v.y * (double)frequency, z = v.z * (double)frequency;
                return new Vector3(
                    (float)GradientNoise.Sample(seed, x, y, z) * power,
                    (float)GradientNoise.Sample(seed + 1, x, y, z) * power,
                    (float)GradientNoise.Sample(seed + 2, x, y, z) * power);
            });
        }

        // Perlin's bias on t in [0, 1]: t^(log b / log 0.5); b = 0.5 leaves t unchanged.
        private static double PerlinBias(double b, double t)
        {
            if (b < 0.0001) b = 0.0001;
            if (b > 0.9999) b = 0.9999;
            if (t <= 0.0) return 0.0;
            if (t >= 1.0) return 1.0;
            return Math.Pow(t, Math.Log(b) / Math.Log(0.5));
        }

        private static double ToUnit(float value)
        {
            double t = (value + 1.0) * 0.5;
            return t < 0.0 ? 0.0 : (t > 1.0 ? 1.0 : t);
        }

        /// <summary>
        /// Perlin gain on the value mapped from [-1, 1] to [0, 1]: above 0.5 pushes values toward the ends, below
        /// 0.5 toward the middle; 0.5 leaves it unchanged.
        /// </summary>
        public static Generator Gain(this Generator source, float gain)
        {
            return new OutputModifier(source, delegate (float value)
            {
                double t = ToUnit(value);
                double g = 1.0 - gain;
                double r = t < 0.5 ? PerlinBias(g, 2.0 * t) * 0.5 : 1.0 - PerlinBias(g, 2.0 - 2.0 * t) * 0.5;
                return (float)(r * 2.0 - 1.0);
            });
        }

        /// <summary>Perlin bias on the value mapped from [-1, 1] to [0, 1]; 0.5 leaves it unchanged.</summary>
        public static Generator Bias(this Generator source, float bias)
        {
            return new OutputModifier(source, delegate (float value)
            {
                return (float)(PerlinBias(bias, ToUnit(value)) * 2.0 - 1.0);
            });
        }

        /// <summary>Maps the value through the curve (curve.Evaluate(value)); a null curve leaves it unchanged.</summary>
        public static Generator Curve(this Generator source, AnimationCurve curve)
        {
            return new OutputModifier(source, delegate (float value)
            {
                return curve != null ? curve.Evaluate(value) : value;
            });
        }

        /// <summary>1 where the value is above the threshold, else 0.</summary>
        public static Generator Binarize(this Generator source, float threshold)
        {
            return new OutputModifier(source, delegate (float value)
            {
                return value > threshold ? 1f : 0f;
            });
        }

        /// <summary>value * scale + shift.</summary>
        public static Generator ScaleShift(this Generator source, float scale, float shift)
        {
            return new OutputModifier(source, delegate (float value)
            {
                return value * scale + shift;
            });
        }
    }
}

// Stand-in for the CoherentNoise library (CoherentNoise.Generation.Fractal: PinkNoise, BillowNoise, RidgeNoise): fractal sums of gradient noise.
namespace CoherentNoise.Generation.Fractal
{
    /// <summary>
    /// Plain fractal Brownian motion: octaves of gradient noise, each at Lacunarity times the frequency and
    /// Persistence times the amplitude of the one before, divided by the summed amplitudes so the result stays in [-1, 1].
    /// </summary>
    public class PinkNoise : Generator
    {
        private readonly int m_Seed;

        public float Frequency { get; set; }
        public float Persistence { get; set; }
        public float Lacunarity { get; set; }
        public int OctaveCount { get; set; }

        public PinkNoise(int seed)
        {
            m_Seed = seed;
            Frequency = 1f;
            Persistence = 0.5f;
            Lacunarity = 2.17f;
            OctaveCount = 6;
        }

        /// <summary>One octave's signal; billow noise folds it.</summary>
        protected virtual double Signal(double noise)
        {
            return noise;
        }

        public override float GetValue(float x, float y, float z)
        {
            double sum = 0.0, amplitudeSum = 0.0, amplitude = 1.0, frequency = Frequency;
            for (int octave = 0; octave < OctaveCount; octave++)
            {
                double noise = GradientNoise.Sample(m_Seed + octave, x * frequency, y * frequency, z * frequency);
                sum += Signal(noise) * amplitude;
                amplitudeSum += System.Math.Abs(amplitude);
                amplitude *= Persistence;
                frequency *= Lacunarity;
            }
            return amplitudeSum > 0.0 ? (float)(sum / amplitudeSum) : 0f;
        }
    }

    /// <summary>
    /// Billow noise: like PinkNoise, but each octave is 2|noise| - 1, giving rounded lumps with sharp creases between.
    /// </summary>
    public class BillowNoise : PinkNoise
    {
        public BillowNoise(int seed) : base(seed)
        {
        }

        protected override double Signal(double noise)
        {
            return 2.0 * System.Math.Abs(noise) - 1.0;
        }
    }

    /// <summary>
    /// Ridged multifractal: each octave is (Offset - |noise|)^2, weighted by the octave before (so ridges carry
    /// detail and valleys stay smooth) and by frequency^-Exponent. Mapped to about [-1, 1].
    /// </summary>
    public class RidgeNoise : Generator
    {
        private readonly int m_Seed;

        public float Frequency { get; set; }
        public float Lacunarity { get; set; }
        public float Exponent { get; set; }
        public float Offset { get; set; }
        public int OctaveCount { get; set; }

        public RidgeNoise(int seed)
        {
            m_Seed = seed;
            Frequency = 1f;
            Lacunarity = 2.17f;
            Exponent = 1f;
            Offset = 1f;
            OctaveCount = 6;
        }

        public override float GetValue(float x, float y, float z)
        {
            double sum = 0.0, weightSum = 0.0, weight = 1.0, frequency = Frequency;
            double relativeFrequency = 1.0;
            for (int octave = 0; octave < OctaveCount; octave++)
            {
                double noise = GradientNoise.Sample(m_Seed + octave, x * frequency, y * frequency, z * frequency);
                double signal = Offset - System.Math.Abs(noise);
                signal *= signal;
                signal *= weight;
                weight = signal * 2.0;
                if (weight > 1.0) weight = 1.0;
                if (weight < 0.0) weight = 0.0;

                double spectral = System.Math.Pow(relativeFrequency, -Exponent);
                sum += signal * spectral;
                // Largest possible signal of an octave is max(Offset, 1 - Offset)^2 with full weight.
                double peak = System.Math.Max(System.Math.Abs(Offset), System.Math.Abs(Offset - 1.0));
                weightSum += peak * peak * spectral;

                frequency *= Lacunarity;
                relativeFrequency *= Lacunarity;
            }
            if (weightSum <= 0.0)
            {
                return -1f;
            }
            return (float)(2.0 * sum / weightSum - 1.0);
        }
    }
}

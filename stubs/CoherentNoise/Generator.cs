// Stand-in for the CoherentNoise library (CoherentNoise.Generator): the base class of every noise generator.
using UnityEngine;

namespace CoherentNoise
{
    /// <summary>
    /// A noise function of 3D space. Rotate and Perturb (src/) and the fractal and Voronoi generators derive from it.
    /// </summary>
    public abstract class Generator
    {
        /// <summary>Noise value at the given point.</summary>
        public abstract float GetValue(float x, float y, float z);

        /// <summary>Same as GetValue(v.x, v.y, v.z).</summary>
        public float GetValue(Vector3 v)
        {
            return GetValue(v.x, v.y, v.z);
        }
    }
}

/*
 * Warps a source generator by sampling it at each point plus an offset that a caller-supplied
 * function returns for that point.
 */
using System;
using UnityEngine;

namespace CoherentNoise.Generation.Displacement
{
	/// <summary>
	///   Displaces input by vector computed by external displacement source
	/// </summary>
	public class Perturb : Generator
	{
		readonly Generator m_Source;
		private readonly Func<Vector3, Vector3> m_DisplacementSource;

		public Perturb(Generator source, Func<Vector3, Vector3> displacementSource)
		{
			m_Source = source;
			m_DisplacementSource = displacementSource;
		}

		public override float GetValue(float x, float y, float z)
		{
			// The offset is computed from the unshifted point, e.g. (1,2,3) with offset (0.5,0,-1)
			// samples the source at (1.5,2,2).
			var displacement = m_DisplacementSource(new Vector3(x, y, z));
			return m_Source.GetValue(x + displacement.x,
			                         y + displacement.y,
			                         z + displacement.z);
		}
	}
}

/*
 * Samples a source generator at the input point rotated by a fixed quaternion, turning the
 * source's pattern; the angle constructor builds that quaternion with Quaternion.Euler, in
 * degrees.
 */
using UnityEngine;

namespace CoherentNoise.Generation.Displacement
{
	/// <summary>
	///   Rotates input vector prior passing it to source generator.
	/// </summary>
	public class Rotate : Generator
	{
		Generator m_Source;
		Quaternion m_Rotation;

		public Rotate(Generator source, Quaternion rotation)
		{
			m_Source = source;
			m_Rotation = rotation;
		}

		public Rotate(Generator source, float angleX, float angleY, float angleZ)
			: this(source, Quaternion.Euler(angleX, angleY, angleZ)) {}

		public override float GetValue(float x, float y, float z)
		{
			var rotatedAxis = m_Rotation*new Vector3(x, y, z);
			return m_Source.GetValue(rotatedAxis);
		}
	}

}

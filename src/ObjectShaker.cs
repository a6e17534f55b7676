using UnityEngine;
using System.Collections;

//! Simple object shaker that will wobble the build in and out based on a supplied curve
public class ObjectShaker : MonoBehaviour 
{
	private Vector3 m_OriginalPos = new Vector3();
	private Quaternion m_OriginalRot = new Quaternion();
	private bool m_IsShakeRunning = false;

	// Toggles which shake we want, position or rotation

	[SerializeField] private bool m_ShakePosition = false;
	[SerializeField] private bool m_ShakeRotation = false;

	[SerializeField] private float m_ShakeIntensityPosition = 0.5f;
	[SerializeField] private float m_ShakeIntensityRotation = 0.5f;

	// Used if we want to only shake either the x,y or z position by turning the other ones off
	[SerializeField] private Vector3 m_PositionScaleXYZ = new Vector3(1.0f, 1.0f, 1.0f);
	[SerializeField] private bool m_UseOnlyPositiveValuesForPosition = false;
	[SerializeField] private Quaternion m_RotationScaleXYZ = new Quaternion(1.0f, 1.0f, 1.0f, 1.0f);

	// This curve defines how the normalised intensity varies over time, negative values on the curve equal negative shake intensity
	[SerializeField] private AnimationCurve m_NormalisedIntensityOverTime;

	// Used to alter the frequency of our perlin noise sample points
	// the higher the value the more we sample adjacent values and the smoother our shake
	[SerializeField] private float m_PositionNoiseFrequency = 1.0f; 
	[SerializeField] private float m_RotationNoiseFrequency = 1.0f;

	// vary from object to object
	[SerializeField] private float m_NoiseDisplacementSeed = 100.0f;

	// Duration of the shake
	public float m_Duration = 1.0f;

	// Used to cause the shake, applies independently to any following object
	public void StartShake()
	{
		// Cache position and rotation so we know where to reset shake back to
		// relative to the parent as if we want it to shake the parent we dont want it to be permanently relative to its world position
		// Taken before the coroutine runs up to its first yield, and not again while a shake runs,
		// so it is never a shaken pose.
		if(!m_IsShakeRunning)
		{
			m_OriginalPos = transform.localPosition;
			m_OriginalRot = transform.localRotation;
		}

		// Started by name so StopCoroutine with the same string can end it.
		StartCoroutine("CR_ProcessShake");
	}

	// Shake the object at the interspaced perlin noise, varying position in each of the axis by their own definable
	// value as well as an overall intensity controlled by Intensity x/ Intensity y/ Intensity z
	private IEnumerator CR_ProcessShake()
	{
		// A second call while a shake runs only logs. It neither restarts nor extends the shake.
		if(m_IsShakeRunning)
		{
			Debug.LogWarning("ProcessShake is being called but a shake is already running on object " + name);
		}
		else
		{
			m_IsShakeRunning = true;

			float startTime = Time.time;
			float timeSinceShakeStarted = 0.0f;
			Quaternion originalBaseRotation = transform.localRotation;
			Vector3 originalBasePosition = transform.localPosition;
			
			while(timeSinceShakeStarted < m_Duration)
			{
				// The curve is sampled on 0 to 1 across the duration, so 0.25 s into a 1 s shake
				// evaluates at 0.25. With m_Duration 0 or less the loop is skipped and the
				// transform is just reset.
				float currentNormalizedShakeIntensity = m_NormalisedIntensityOverTime.Evaluate(timeSinceShakeStarted / m_Duration);

				if(m_ShakePosition)
				{
					float trueShakeIntensity = currentNormalizedShakeIntensity * m_ShakeIntensityPosition;
					// The -0.5 shift lets the offset fall either side of the base position. With a
					// shift of 0 the raw noise value is used unshifted.
					float perlinShift = -0.5f;

					if(m_UseOnlyPositiveValuesForPosition)
					{
						perlinShift = 0.0f;
					}

					// Each axis samples noise at its own offset (0, seed, 2 * seed) so the axes do
					// not move in lockstep.
					transform.localPosition = originalBasePosition + trueShakeIntensity * 
						new Vector3((Util.PerlinNoise(timeSinceShakeStarted * m_PositionNoiseFrequency, 0) + perlinShift) * m_PositionScaleXYZ.x,
						(Util.PerlinNoise(timeSinceShakeStarted * m_PositionNoiseFrequency, m_NoiseDisplacementSeed) + perlinShift) * m_PositionScaleXYZ.y,
						(Util.PerlinNoise(timeSinceShakeStarted * m_PositionNoiseFrequency, m_NoiseDisplacementSeed * 2) + perlinShift) * m_PositionScaleXYZ.z);
				}

				if(m_ShakeRotation)
				{
					float trueShakeIntensity = currentNormalizedShakeIntensity * m_ShakeIntensityRotation;

					// Each quaternion component is offset by noise at its own seed multiple, 0 to
					// 3.
					transform.localRotation = new Quaternion(
						originalBaseRotation.x + m_RotationScaleXYZ.x * (Util.PerlinNoise(timeSinceShakeStarted * m_RotationNoiseFrequency, 0) - 0.5f) * trueShakeIntensity,
						originalBaseRotation.y + m_RotationScaleXYZ.y * (Util.PerlinNoise(timeSinceShakeStarted * m_RotationNoiseFrequency, m_NoiseDisplacementSeed) - 0.5f) * trueShakeIntensity,
						originalBaseRotation.z + m_RotationScaleXYZ.z * (Util.PerlinNoise(timeSinceShakeStarted * m_RotationNoiseFrequency, m_NoiseDisplacementSeed * 2) - 0.5f) * trueShakeIntensity,
						originalBaseRotation.w + m_RotationScaleXYZ.w * (Util.PerlinNoise(timeSinceShakeStarted * m_RotationNoiseFrequency, m_NoiseDisplacementSeed * 3) - 0.5f) * trueShakeIntensity);
				}

				// Elapsed time is re-read from Time.time after each frame, so it follows the time
				// scale. At a scale of 0 the shake holds still.
				yield return null;

				// Since the timescale may be changing we must catch it here and recalculate our time duration
				timeSinceShakeStarted = Time.time - startTime; 
			}

			// The flag is cleared before resetting so a new StartShake can run once this one ends.
			m_IsShakeRunning = false;
			ResetPositionAndRotation();
		}
	}

	// Set position and rotation back to what it was before we are done with it
	private void ResetPositionAndRotation()
	{
		// Only the channels this shaker drives are restored, so other code may move rotation while
		// only position is shaken.
		if(m_ShakePosition)
		{
			transform.localPosition = m_OriginalPos;
		}

		if(m_ShakeRotation)
		{
			transform.localRotation = m_OriginalRot;
		}
	}

	public void StopShake()
	{
		// StopCoroutine by name only matches coroutines started with the same string, which
		// StartShake does.
		if(m_IsShakeRunning)
		{
			StopCoroutine("CR_ProcessShake");
			ResetPositionAndRotation();
			m_IsShakeRunning = false;
		}
	}
}

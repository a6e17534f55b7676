/*
 * Drives camera shake by running one coroutine per request, which samples Perlin noise each frame
 * and passes position and rotation offsets to the required CameraManager. Each shake type's
 * CamShakeConfig holds both its settings and its run-state flags, so coroutines, StopCamShake and
 * the level event handlers all steer a shake through that shared object. A shake's strength comes
 * from a curve over elapsed time, optionally scaled by a curve over the trigger object's 2D
 * distance from the main camera. Level end turns the system off and level start turns it on, and
 * both clear every running shake.
 */
using System.Collections;
using UnityEngine;

using Debug = UnityEngine.Debug;

[RequireComponent(typeof(CameraManager))]
public class CameraShaker : MonoBehaviour
{
    [System.Serializable]
    public class CamShakeConfig
    {
        /// <summary>
        /// Run-state set by the coroutine and the stop methods, not by the inspector.
        /// m_NumShakesStarted gives each request an id, so that only the newest coroutine for this
        /// config keeps going.
        /// </summary>
        [HideInInspector]
        public bool m_IsShakeRunning = false;
        [HideInInspector]
        public bool m_ContinueShaking = false;
        [HideInInspector]
        public int m_NumShakesStarted = 0;

        public ShakeType m_ShakeType;
        public bool m_ShakePosition = false;
        public bool m_UseOnlyPositiveValuesForPosition = false;

        /// <summary>
        /// The time curve is sampled with elapsed time over m_Duration, so its 0 to 1 span covers
        /// the whole shake.
        /// </summary>
        public AnimationCurve m_NormalisedIntensityOverTime;
        public AnimationCurve m_NormalisedIntensityOverDistance;

        public bool m_StartNewShakeIfCalledAgain = true;
        public bool m_ShakeRotation = true;

        public float m_Duration = 3.0f;
        public float m_ShakeIntensityPosition = 0.5f;
        public float m_ShakeIntensityRotation = 0.5f;
        public Vector3 m_PositionScaleXYZ = new Vector3(1f,1f,1f);
        public Vector3 m_RotationScaleXYZ = new Vector3(1f, 1f, 1f);
        public float m_PositionNoiseFrequency = 10.0f;
        public float m_RotationNoiseFrequency = 10.0f;
    }

    private static CameraShaker _instance = null;

    private CameraManager m_CameraManager;

    [SerializeField]
    private CamShakeConfig[] m_CamShakes;

    /// <summary>
    /// Checked only when a shake starts, so clearing it does not by itself end shakes that are
    /// already running.
    /// </summary>
    public bool m_ShakeSystemActive = true;

    [SerializeField]
    private float m_NoiseDisplacementInputY = 100.0f;

    [SerializeField]
    private float m_DistAtWhichIntensityIsMinimum = 50.0f;

    public static CameraShaker instance {

        get
        {            
            return _instance;
        }
    }

    void Awake()
    {
        // A second instance destroys its own GameObject, so only the first one registered stays
        // reachable through instance.
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(this.gameObject);
        }

        m_CameraManager = GetComponent<CameraManager>();
    }

    void Start()
    {
        // Paired with the removals in OnDestroy, so that no handler stays subscribed on a
        // destroyed shaker.
        LevelEnd.OnReachedEndOfLevelScreen += HandleEventEndScreenReached;
        FailMenu.OnContinueToEndOfLevelScreen += HandleEventEndScreenReached;

        LevelManager.OnPlayerStartingLevel += HandleEventStartingLevel;
    }
   
    void OnDestroy()
    {
        LevelEnd.OnReachedEndOfLevelScreen -= HandleEventEndScreenReached;
        FailMenu.OnContinueToEndOfLevelScreen -= HandleEventEndScreenReached;

        LevelManager.OnPlayerStartingLevel -= HandleEventStartingLevel;
    }

    public void StartCamShake(ShakeType shakeType, GameObject objectThatTriggeredShake, int seed)
    {
        StartCoroutine(CR_ProcessCamShake(shakeType, seed, objectThatTriggeredShake));
    }

    public void StartCamShake(ShakeType shakeType, GameObject objectThatTriggeredShake)
    {
        // A fresh seed per call makes repeated shakes of one type follow different noise paths.
        int seed = Util.GetNextSeed();
        StartCamShake(shakeType, objectThatTriggeredShake, seed);
    }

    public void StartCamShake(ShakeType shakeType, int seed)
    {
        StartCamShake(shakeType, null, seed);
    }

    public void StartCamShake(ShakeType shakeType)
    {
        // No trigger object means the distance curve is skipped and the full time intensity is
        // used.
        StartCamShake(shakeType, null);
    }

    private IEnumerator CR_ProcessCamShake(ShakeType shakeType, int randomSeed, GameObject objectThatTriggeredShake) // the 'randomSeed' is to add variety each time the shake is triggered
    {
        // get the shake from the type
        CamShakeConfig camShake = GetShakeConfigFromType(shakeType);

        // A type missing from m_CamShakes has already been logged as an error by the lookup.
        if (camShake == null)
        {
            yield break; // kill coroutine
        }

        if (!m_ShakeSystemActive)
        {
            yield break; // kill coroutine
        }

        if (camShake.m_IsShakeRunning)
        {
            if (!camShake.m_StartNewShakeIfCalledAgain)
            {
                Debug.LogWarning("ProcessShake: shake " + shakeType + " is already running, and m_StartNewShakeIfCalledAgain is set to false. Ignoring this shake request");
                yield break; // kill coroutine
            }
        }

        camShake.m_IsShakeRunning = true;
        camShake.m_ContinueShaking = true;
        // Incrementing here makes this coroutine the newest one, which ends any older coroutine
        // for the same config at its next check.
        int shakeNumber = ++camShake.m_NumShakesStarted;

        float startTime = Time.time;
        float timeSinceShakeStarted = 0.0f;
        float finalShakeIntensity = 0.0f;

        // Every coroutine running this shake reads the same config flags, so a repeat call takes
        // them over and the older coroutine ends at its next check, leaving only the newest timer.
        while (camShake.m_ContinueShaking)
        {
            float currentNormalizedShakeIntensity = camShake.m_NormalisedIntensityOverTime.Evaluate(timeSinceShakeStarted / camShake.m_Duration);

            if (objectThatTriggeredShake != null)
            {
                Vector2 shakerPosition = objectThatTriggeredShake.transform.position;
                float distanceFromShaker = Vector2.Distance(shakerPosition, m_CameraManager.m_MainCamera.transform.position);
                // Example: with the trigger 25 units away and a minimum distance of 50, the
                // distance curve is read at 0.5 and its value multiplies the time intensity.
                currentNormalizedShakeIntensity *= camShake.m_NormalisedIntensityOverDistance.Evaluate(distanceFromShaker / m_DistAtWhichIntensityIsMinimum);
            }

            if (camShake.m_ShakePosition)
            {
                finalShakeIntensity = currentNormalizedShakeIntensity * camShake.m_ShakeIntensityPosition;

                // Subtracting 0.5 shifts each noise sample down before scaling. With the
                // positive-only option the offset is zero and the raw sample is used.
                float offsetVal = -0.5f;
                if(camShake.m_UseOnlyPositiveValuesForPosition)
                {
                    offsetVal = 0.0f;
                }

                Vector3 posNoise = finalShakeIntensity * new Vector3(
                    ((Util.PerlinNoise(timeSinceShakeStarted * camShake.m_PositionNoiseFrequency, randomSeed) + offsetVal) * camShake.m_PositionScaleXYZ.x),
                    ((Util.PerlinNoise(timeSinceShakeStarted * camShake.m_PositionNoiseFrequency, randomSeed + m_NoiseDisplacementInputY) + offsetVal) * camShake.m_PositionScaleXYZ.y),
                    ((Util.PerlinNoise(timeSinceShakeStarted * camShake.m_PositionNoiseFrequency, randomSeed + m_NoiseDisplacementInputY * 2.0f) + offsetVal) * camShake.m_PositionScaleXYZ.z));
                
                m_CameraManager.ApplyAdditionalTranslation(posNoise);

            }

            if (camShake.m_ShakeRotation)
            {
                // finalShakeIntensity is overwritten here, so position and rotation each use their
                // own intensity and share only the curve factor.
                finalShakeIntensity = currentNormalizedShakeIntensity * camShake.m_ShakeIntensityRotation;

                Vector3 rotNoise = new Vector3(
                    ((camShake.m_RotationScaleXYZ.x * ((Util.PerlinNoise(timeSinceShakeStarted * camShake.m_RotationNoiseFrequency, randomSeed) - 0.5f) * finalShakeIntensity))),
                    ((camShake.m_RotationScaleXYZ.y * ((Util.PerlinNoise(timeSinceShakeStarted * camShake.m_RotationNoiseFrequency, randomSeed + m_NoiseDisplacementInputY) - 0.5f) * finalShakeIntensity))),
                    ((camShake.m_RotationScaleXYZ.z * ((Util.PerlinNoise(timeSinceShakeStarted * camShake.m_RotationNoiseFrequency, randomSeed + m_NoiseDisplacementInputY * 2.0f) - 0.5f) * finalShakeIntensity))));
                               
                m_CameraManager.ApplyAdditionalRotation(Quaternion.Euler(rotNoise));
                
            }

            yield return null; // wait for next frame

            // A superseded coroutine leaves without clearing m_IsShakeRunning, because the newer
            // coroutine still owns that flag.
            if (shakeNumber != camShake.m_NumShakesStarted)
            {
                yield break; // a newer request of this shake has taken over
            }

            // Time is checked after the yield, so the loop ends before a sample is applied once
            // more than m_Duration has passed. With a 3 second duration, the last sample applied
            // is at 3 seconds or earlier.
            timeSinceShakeStarted = Time.time - startTime;
            if (timeSinceShakeStarted > camShake.m_Duration)
            {
                camShake.m_ContinueShaking = false;
            }
        }

        // Reached after the time runs out or after a stop clears m_ContinueShaking.
        camShake.m_IsShakeRunning = false;
    }

    public void StopCamShake(ShakeType shakeType)
    {
        CamShakeConfig camShake = GetShakeConfigFromType(shakeType);
        if (camShake != null)
        {
            if (camShake.m_IsShakeRunning)
            {
                // The coroutine notices on its next frame, when the loop condition fails.
                camShake.m_ContinueShaking = false;
                camShake.m_IsShakeRunning = false;
            }
            else
            {
                Debug.Log("No cam shake of type " + shakeType + " is currently running so can't stop one.");
            }
        }        
    }

    public void StopAllCamShakes()
    {
        // Clears the flags of every config, whether or not it is running.
        for (int i = 0; i < m_CamShakes.Length; i++)
        {
            m_CamShakes[i].m_ContinueShaking = false;
            m_CamShakes[i].m_IsShakeRunning = false;
        }
    }

    private CamShakeConfig GetShakeConfigFromType(ShakeType shakeType)
    {
        for (int i=0; i<m_CamShakes.Length; i++)
        {
            // If two entries share a type, the first one is always returned.
            if (m_CamShakes[i].m_ShakeType == shakeType)
            {
                return m_CamShakes[i];
            }
        }

        Debug.LogError("Could not find camera shake: " + shakeType + " in the settings array in CameraShaker.");
        return null;
    }

    void HandleEventEndScreenReached()
    {
        // Turning the flag off blocks new requests, and StopAllCamShakes ends the shakes already
        // running.
        m_ShakeSystemActive = false;
        StopAllCamShakes();
    }

    void HandleEventStartingLevel()
    {
        m_ShakeSystemActive = true;
        StopAllCamShakes();
    }
}

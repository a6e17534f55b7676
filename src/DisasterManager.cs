using UnityEngine;

// --------------------------------------------------------------------
// DisasterManager
//
// Component that keeps track of how much disruption players has caused
// in the world, via the function AddDisruptionEvent.
// If enough disruption is added, a Disaster will be triggered - such as 
// a volcano erupting.
//
// Notes:
//  - The implementation listens for the Explosive exploded event and adds
//      disruption each time an explosive goes off.
// --------------------------------------------------------------------

/// <summary>
/// Component that keeps track of how much disruption has occured, and triggers disasters when enough has accumulated.
/// </summary>
[RequireComponent(typeof(Triggerable))]
public class DisasterManager : MonoBehaviour
{
    /// <summary>
    /// The triggerable component effects that are triggered when a Disaster occurs.
    /// </summary>
    private Triggerable m_TriggerableDisaster;

    /// <summary>
    /// How much a Disruption Event that was caused by an explosive is worth.
    /// </summary>
    [SerializeField]
    private float m_DisruptionValueExplosion = 40;

    /// <summary>
    /// The "cap" on disruption - when the total disruption value exceeds this value, the disaster is triggered.
    /// </summary>
    [SerializeField]
    private float m_MaxDisruptionBeforeTrigger = 100;

    /// <summary>
    /// Maximum number of seconds between disruption events before the accumulated disruption is reset.
    /// </summary>
    [SerializeField]
    private float m_MaxTimeBetweenDisruptionEvents = 2;

    /// <summary>
    /// Minimum time between disasters if they occur concurrently.
    /// </summary>
    [SerializeField]
    private float m_MinTimeBetweenConcurrentDisasters = 10;

    /// <summary>
    /// The total amount of disruption that has accumulated since the last disaster occured - or
    /// since the game was started (if no disaster has triggered yet).
    /// </summary>
    public float m_CurrentDisruptionLevel { get; private set; }

    /// <summary>
    /// The time at which the last singular "disruption event," such as an individual bomb going off, occured.
    /// Note that this doesn't take into account whether a Disaster was triggered from the disruption event. 
    /// </summary>
    public float m_TimeLastDisruptionEventOccurred { get; private set; }

    /// <summary>
    /// The time at which the last disaster was triggered.
    /// </summary>
    public float m_TimeLastDisasterOccurred { get; private set; }

    // --------------------
    // Private functions
    // --------------------
    private void Awake()
    {

        // RequireComponent guarantees this component exists.
        m_TriggerableDisaster = GetComponent<Triggerable>();
    }

    private void Start()
    {
        // These are static events, so the matching removal in OnDestroy is needed to stop calls on
        // a destroyed object.
        Explosive.OnExploded += HandleEventExplosiveExploded;
        LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;
    }

    private void OnDestroy()
    {
        Explosive.OnExploded -= HandleEventExplosiveExploded;
        LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
    }

    /// <summary>
    /// With the defaults, each explosion adds 40 and the test is a strict greater-than against 100.
    /// Two explosions within 2 seconds of each other give 80, and a third gives 120, which
    /// triggers.
    /// </summary>
    private void AddDisruptionEvent(float disruptionValue)
    {
        // ------------
        // Update the current disruption level and check if we're allowed to disrupt.
        // ------------
        // If the time between this and the last event is too great, the current disruption level is reset.
        if (Time.time > m_MaxTimeBetweenDisruptionEvents + m_TimeLastDisruptionEventOccurred)
        {
            m_CurrentDisruptionLevel = 0;
        }

        // Disruption only accumulates once the minimum time since the last disaster has passed.
        if (!(Time.time < m_TimeLastDisasterOccurred + m_MinTimeBetweenConcurrentDisasters))
        {
            // During the cooldown nothing is added, but the event time is still updated below. A
            // steady stream of explosions then keeps the gap short until the cooldown ends.
            m_CurrentDisruptionLevel += disruptionValue;
        }

        // ------------
        // Trigger the disaster if necessary. 
        // ------------
        if (m_CurrentDisruptionLevel > m_MaxDisruptionBeforeTrigger)
        {
            Debug.Log(Time.time.ToString("F2") + ": --- Triggering disaster, current disruption value is: " + m_CurrentDisruptionLevel 
                + ", which is greater than m_MaxDisruptionBeforeTrigger: " + m_MaxDisruptionBeforeTrigger);

            // The cooldown starts and the level clears even if this attempt does not fire.
            m_TriggerableDisaster.AttemptToTrigger();

            m_TimeLastDisasterOccurred = Time.time;
            m_CurrentDisruptionLevel = 0;
        }

        // ------------
        // Update time last disruption event occurred, regardless of whether a disaster occurs as a result or not.
        // ------------
        m_TimeLastDisruptionEventOccurred = Time.time;
    }

    // --------------------
    // Event listeners
    // --------------------
    private void HandleEventExplosiveExploded()
    {
        AddDisruptionEvent(m_DisruptionValueExplosion);
    }

    private void HandleEventPlayerStartingLevel()
    {
        // Using -999 makes the first event of a level count as both past the reset gap and past
        // the cooldown. For example, at a time of 5 seconds, 5 > 2 + -999 resets the level and 5 <
        // -999 + 10 is false, so the explosion adds its value.
        m_TimeLastDisruptionEventOccurred = -999f;
        m_TimeLastDisasterOccurred = -999f;
    }
}

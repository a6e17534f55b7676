using UnityEngine;
using System.Collections;

//! Used to trigger a Triggerable object type at a certain interval
[RequireComponent(typeof(Triggerable))]
public class TriggerSequencer : MonoBehaviour 
{
	private Triggerable m_TriggerableObject = null;
	private bool m_TriggeringAtIntervals = false;
	
	[SerializeField] private float m_DelayBetweenTriggersMin = 10.0f;
	[SerializeField] private float m_DelayBetweenTriggersMax = 15.0f;
	[SerializeField] private bool m_ActivateTimerOnStartup = true;

	private void Awake()
	{
		m_TriggerableObject = GetComponent<Triggerable>();
	}

	private void Start()
	{
		if(m_ActivateTimerOnStartup)
		{
			StartTriggeringAtTimeIntervals();
		}
	}

	// Trigger object at a certain rate
	public void StartTriggeringAtTimeIntervals()
	{
		m_TriggeringAtIntervals = true;
		// Started by name so StopCoroutine with the same string can end it. Calling this while
		// already running starts a second loop.
		StartCoroutine("CR_TriggerAfterDelay");
	}

	// Stop triggering the Triggerable at a certain interval, user can manually trigger it after the stop, that
	// normally triggeres it through a proximity trigger or a proximity select touch for example
	public void StopTriggeringAtTimeIntervals()
	{
		m_TriggeringAtIntervals = false;
		StopCoroutine("CR_TriggerAfterDelay");
	}

	// Trigger the asset perodically, waiting a certain time inbetween each call
	private IEnumerator CR_TriggerAfterDelay()
	{
		// Stop clears this flag as well as stopping the coroutine, and the flag is checked again
		// after each wait.
		while(m_TriggeringAtIntervals)
		{
			// Random delay
			float delay = Util.Random(m_DelayBetweenTriggersMin, m_DelayBetweenTriggersMax);
			// The delay is drawn afresh each cycle between the min and max, 10 to 15 s with the
			// defaults.
			yield return new WaitForSeconds(delay);
			
			// Make sure the triggering variable has not been changed whilst waiting
			if(m_TriggeringAtIntervals)
			{
				// It might be the case that the TriggerableObject was already triggered through a proximity trigger during this time
				// in which case to trigger it this more could cause unintended behaviour, if we dont want this what we could do
				// is set our object to not be triggerable more than once...
				m_TriggerableObject.AttemptToTrigger();
			}
		}
	}
}

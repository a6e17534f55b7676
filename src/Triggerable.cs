using UnityEngine;
using System.Collections.Generic;

//! Defines an object that can be triggered, and as such has ITriggerable action(s) on the same object performed when used
/*!
    A triggerable object can derive from it or can wrap it or other objects appropriately.
    It will also handle resetting (which is able to overcome if the object is deleted and recreated rather than disabled)
*/
public class Triggerable : SceneObject
{
	public bool m_TriggeredThisLife { get; protected set; }

	private List<ITriggerable> m_TriggerableObjects = null;

	[SerializeField] private bool m_TriggerOnStartup = false;
	[SerializeField] private bool m_TriggerableOnlyOncePerLife = true;

	private void Awake()
	{
		// Collected once here, and AttemptToTrigger runs only this list.
		Util.GetInterfaces<ITriggerable>(out m_TriggerableObjects, gameObject);
	}

	protected override void Start()
	{
		// base.Start runs before any startup trigger.
		base.Start();

		if(m_TriggerOnStartup)
		{
			AttemptToTrigger();
		}
	}

	// Performs every ITriggerable action on this object, unless it may only be triggered once per life and already has been
	public void AttemptToTrigger()
	{
		// Fires when not yet triggered this life, or every time when the once-per-life limit is
		// off.
		if(!m_TriggeredThisLife || !m_TriggerableOnlyOncePerLife)
		{
			foreach(ITriggerable tri in m_TriggerableObjects)
			{
				tri.PerformTriggeredAction();
			}

			// Our flag that it has been used once
			m_TriggeredThisLife = true;
		}
	}

	/// <summary>
	/// Clearing the flag lets a once-per-life object fire again after a reset.
	/// </summary>
	protected override void Reset()
	{
		if(m_TriggeredThisLife)
		{
			m_TriggeredThisLife = false;
		}
	}
}

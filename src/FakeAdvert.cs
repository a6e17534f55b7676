/*
 * Shows a countdown panel whenever P_AdManager raises its fake-ad start event, counting the given
 * duration down in real-time seconds and hiding the panel at the end.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FakeAdvert : UIGroup
{
	[SerializeField]
	private Text m_Text_Countdown;
	protected override void Start()
	{
		base.Start();
		P_AdManager.OnFakeAdStarting += HandleEventFakeAdStarted;
	}
	private void OnDestroy()
	{
		P_AdManager.OnFakeAdStarting -= HandleEventFakeAdStarted;
	}
	private void HandleEventFakeAdStarted(float timeForAdToComplete)
	{
		StartCoroutine("CR_FakeAdRunCountdown", timeForAdToComplete);
	}
	private IEnumerator CR_FakeAdRunCountdown(float timeForAdToComplete)
	{
		SetActiveState(true);
		float timeRemaining = timeForAdToComplete;
		// Uses unscaled time; for example, 2.5 shows 2.5, 1.5 and 0.5, then the panel closes.
		while (timeRemaining > 0f)
		{
			m_Text_Countdown.text = timeRemaining.ToString();
			yield return new WaitForSecondsRealtime(1f);
			timeRemaining -= 1f;
		}
		SetActiveState(false);
	}
}

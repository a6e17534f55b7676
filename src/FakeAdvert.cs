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
		P_AdManager.OnFakeAdStarting += new P_AdManager.AdManagerAction(this.HandleEventFakeAdStarted);
	}
	private void OnDestroy()
	{
		P_AdManager.OnFakeAdStarting -= new P_AdManager.AdManagerAction(this.HandleEventFakeAdStarted);
	}
	/// <summary>
	/// Started by name with the duration as its single argument.
	/// </summary>
	private void HandleEventFakeAdStarted(float TimeForAdToComplete)
	{
		base.StartCoroutine("CR_FakeAdRunCountdown", TimeForAdToComplete);
	}
	private IEnumerator CR_FakeAdRunCountdown(float TimeForAdToComplete)
	{
		this.SetActiveState(true);
		float timeRemaining = TimeForAdToComplete;
		while (timeRemaining > 0f)
		{
			this.m_Text_Countdown.text = timeRemaining.ToString();
			// Realtime wait so the countdown runs even if the game is paused or time-scaled.
			yield return new WaitForSecondsRealtime(1f);
			// Counts in whole seconds; a fractional start such as 2.5 shows 2.5, 1.5, 0.5 and then
			// hides.
			timeRemaining -= 1f;
		}
		this.SetActiveState(false);
		yield break;
	}
}

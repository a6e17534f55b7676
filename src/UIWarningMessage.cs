/*
 * Shows warning text whenever P_AdManager raises a warning request, and raises its own static
 * event when the dismiss button is clicked. It subscribes in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWarningMessage : UIGroup 
{
	
	[SerializeField]
	private Text m_Text_WarningMessage;

	public delegate void UIWarningMessageAction();
	public static event UIWarningMessageAction OnWarningMessageDismissed;
	
	protected override void Awake()
	{
		base.Awake();

		Util.WarnIfObjectNull(() => m_Text_WarningMessage);
	}

	protected override void Start () 
	{
		base.Start();

		P_AdManager.OnWarningMessageRequested += HandleEventWarningMessageRequested;
	}

	private void OnDestroy()
	{
		P_AdManager.OnWarningMessageRequested -= HandleEventWarningMessageRequested;
	}

	private void HandleEventWarningMessageRequested(string warningMessage)
	{
		m_Text_WarningMessage.text = warningMessage;
		SetActiveState(true);
	}

	/// <summary>
	/// Dismissing only raises the event; the panel does not hide itself here, so that is left to
	/// subscribers.
	/// </summary>
	public void Button_DismissWarningMessage()
	{
		Debug.Log("Clicked continue on warning message");

		SendEventWarningMessageDismissed();
	}

	public void SendEventWarningMessageDismissed()
	{
		if (OnWarningMessageDismissed != null)
		{
			OnWarningMessageDismissed();
		}
	}
}

/*
 * Shows one line of a level bonus breakdown: a description set by Initialise, plus an amount that
 * stays hidden until DisplayBonus fills it in and plays a sound. Initialise needs the
 * RectTransform cached in Awake, so it must run after Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelBonusLine : UIGroup 
{
	/// <summary>
	/// The description as given to Initialise. AddValueToEndOfLine always builds from this, so a
	/// second append replaces the first rather than adding to it.
	/// </summary>
	string m_Text;

	[SerializeField] Text m_Text_LevelBonusDescription;
	[SerializeField] Text m_Text_LevelBonusAmount;

	RectTransform m_RectTransform;

	protected override void Awake() 
	{
		base.Awake();

		Util.WarnIfObjectNull(() => m_Text_LevelBonusDescription);
		Util.WarnIfObjectNull(() => m_Text_LevelBonusAmount);

		m_RectTransform = GetComponent<RectTransform>();
		Util.WarnIfObjectNull(() => m_RectTransform);
	}

	public void Initialise(string text)
	{
		Initialise(text, Vector2.zero);
	}

	public void Initialise(string text, Vector2 offset)
	{
		m_Text = text;
		m_Text_LevelBonusDescription.text = text;
		m_Text_LevelBonusAmount.enabled = false;
		SetActiveState(false);
		// The offset is added to the current local position, so each call to Initialise moves the
		// line again.
		m_RectTransform.localPosition += new Vector3(offset.x, offset.y);
	}

	public void DisplayBonus(int bonusAmount)
	{
		m_Text_LevelBonusAmount.enabled = true;
		// For a bonus of 250 this shows "+ 250".
		m_Text_LevelBonusAmount.text = "+ " + bonusAmount.ToString ();

		SoundManager.Instance.PlayOneShotSound ("event:/FX/UI/EarnPoints", transform);
	}

	public void AddValueToEndOfLine(string textToAppend)
	{
		m_Text_LevelBonusDescription.text = m_Text + textToAppend;
	}
}

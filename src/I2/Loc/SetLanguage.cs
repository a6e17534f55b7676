/*
 * Sets LocalizationManager.CurrentLanguage to _Language when ApplyLanguage runs, but only if
 * HasLanguage accepts that name; otherwise the language stays as it is.
 */
using UnityEngine;

namespace I2.Loc
{
    [AddComponentMenu("I2/Localization/SetLanguage Button")]
	public class SetLanguage : MonoBehaviour 
	{
		public string _Language;

		void OnClick ()
		{
			ApplyLanguage ();
		}

		public void ApplyLanguage()
		{
			if (LocalizationManager.HasLanguage (_Language, true, true, true))
				LocalizationManager.CurrentLanguage = _Language;
		}
	}
}

/*
 * Turns a Dropdown on the same GameObject into a language picker. On enable it lists every
 * language, selects the current one and subscribes OnValueChanged, which writes the chosen
 * option's text back as CurrentLanguage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/SetLanguage Dropdown")]
	public class SetLanguageDropdown : MonoBehaviour 
	{
		void OnEnable ()
		{
			Dropdown dropdown = GetComponent<Dropdown>();
			if (dropdown == null)	return;

			string CurrentLanguage = LocalizationManager.CurrentLanguage;

			// UpdateSources runs first when no source is loaded, before the language list is read.
			if (LocalizationManager.Sources.Count==0)
				LocalizationManager.UpdateSources();

			var languages = LocalizationManager.GetAllLanguages(true);

			dropdown.ClearOptions ();
			dropdown.AddOptions (languages);
			dropdown.value = languages.IndexOf(CurrentLanguage);

			// Removing before adding keeps a single listener across repeated enables.
			dropdown.onValueChanged.RemoveListener (OnValueChanged);
			dropdown.onValueChanged.AddListener (OnValueChanged);
		}

		void OnValueChanged( int index )
		{
			Dropdown dropdown = GetComponent<Dropdown>();

			// A negative index is reset to 0, selecting the first option, before its text is read.
			if (index < 0) 
			{
				index = 0;
				dropdown.value = index;
			}

			LocalizationManager.CurrentLanguage = dropdown.options[index].text;
		}
	}
}

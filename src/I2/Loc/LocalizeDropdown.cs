/*
 * Fills a Dropdown on the same GameObject with the translations of the terms in _Terms, in list
 * order. The options are rebuilt on Start, on OnEnable and on every
 * LocalizationManager.OnLocalizeEvent; OnDestroy removes that subscription.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/Localize Dropdown")]
	public class LocalizeDropdown: MonoBehaviour
	{
		public List<string> _Terms = new List<string>();

		public void Start()
		{
			LocalizationManager.OnLocalizeEvent += OnLocalize;
			OnLocalize();
		}

		public void OnDestroy()
		{
			LocalizationManager.OnLocalizeEvent -= OnLocalize;
		}

		void OnEnable()
        {
			OnLocalize();
        }

		public void OnLocalize()
		{
			// No rebuild happens while the component or its object is inactive or no language is
			// set; OnEnable does it later.
			if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
				return;
			if (string.IsNullOrEmpty (LocalizationManager.CurrentLanguage))
				return;

			UpdateLocalization ();
		}

		public void UpdateLocalization()
		{
			var dropdown = GetComponent<Dropdown>();
			if (dropdown == null)	return;

			// Only the option texts are replaced; the selected index is left alone, and
			// RefreshShownValue redraws the caption.
			dropdown.options.Clear ();
			foreach (string term in _Terms)
			{
				string Translation = LocalizationManager.GetTermTranslation (term);
				dropdown.options.Add( new Dropdown.OptionData(Translation));
			}

			dropdown.RefreshShownValue();
		}
    }
}

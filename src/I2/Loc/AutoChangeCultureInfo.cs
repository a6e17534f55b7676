/*
 * Asks LocalizationManager to enable culture-info changes when Start runs.
 */
using UnityEngine;

namespace I2.Loc
{
	public class AutoChangeCultureInfo : MonoBehaviour 
	{
		public void Start () 
		{
			LocalizationManager.EnableChangingCultureInfo(true);
		}
	}
}

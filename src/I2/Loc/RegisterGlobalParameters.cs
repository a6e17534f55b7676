/*
 * While enabled, registers itself in LocalizationManager.ParamManagers as a global parameter
 * source and relocalizes everything when it joins. GetParameterValue returns null here, so
 * subclasses override it to supply values.
 */
using UnityEngine;
using System.Collections.Generic;


namespace I2.Loc
{
    public class RegisterGlobalParameters : MonoBehaviour, ILocalizationParamsManager
    {
        public virtual void OnEnable()
        {
            // The Contains check keeps a single entry for this instance and skips LocalizeAll when
            // it is already listed.
            if (!LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }
        }

        public virtual void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }

        public virtual string GetParameterValue(string ParamName)
        {
            return null;
        }
    }
}

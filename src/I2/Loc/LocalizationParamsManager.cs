/*
 * Keeps a serialized list of name/value pairs on a GameObject and answers parameter lookups by
 * exact name through ILocalizationParamsManager. SetParameterValue updates the first pair with a
 * matching name or appends a new one. By default it then asks the Localize component on the same
 * GameObject, if there is one, to localize again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace I2.Loc
{
    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        [System.Serializable]
        public struct ParamValue
        {
            public string Name;
            public string Value;
        }

        [SerializeField]
        public List<ParamValue> _Params = new List<ParamValue>();

        public string GetParameterValue( string ParamName)
        {
            // A null list returns null, as does a name that is not present; if names repeat, the
            // first match wins.
            if (_Params != null)
            {
                for (int i = 0, imax = _Params.Count; i < imax; ++i)
                    if (_Params[i].Name == ParamName)
                        return _Params[i].Value;
            }
            return null;
        }

        public void SetParameterValue(string ParamName, string ParamValue, bool localize=true )
        {
            bool bAdd = true;
            for (int i = 0, imax = _Params.Count; i < imax; ++i)
            {
                if (_Params [i].Name == ParamName)
                {
                    // ParamValue is a struct, so the element is copied out, changed and written
                    // back; assigning to _Params[i].Value directly would not compile.
                    ParamValue val = _Params [i];
                    val.Value = ParamValue;
                    _Params [i] = val;
                    bAdd = false;
                    break;
                }
            }

            if (bAdd) 
            {
                _Params.Add (new ParamValue(){ Name=ParamName, Value=ParamValue });
            }

            // Pass localize=false to set several parameters in a row, then call OnLocalize once at
            // the end.
            if (localize)
            {
                OnLocalize();
            }
        }

        public void OnLocalize()
        {
            var Localize = GetComponent<Localize>();
            if (Localize != null)
            {
                Localize.OnLocalize( true );
            }
        }
    }
}

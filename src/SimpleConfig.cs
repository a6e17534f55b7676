using UnityEngine;

//---------------------------------------------
//
//A class for creating a simple configuration that allows
//us to set some game variables
//
//---------------------------------------------
public class SimpleConfig 
{
    //---------------------------

    //Name of the config
    public string Name;

    //---------------------------
    static public SimpleConfig GetConfigThatMatchesName(SimpleConfig[] configs, string configName)
    {
        // Null and empty arrays both log an error and return null, so callers must handle a null
        // result.
        if (configs == null)
        {
            Debug.LogError("config is null, something has gone horribly wrong.");
            return null;
        }

        if (configs.Length == 0)
        {
            Debug.LogError("config length is 0, something has gone horribly wrong.");
            return null;
        }

        //If no config name then just return the first available one
        if (configName == null)
        {
            Debug.LogWarning("Config name string is blank, choosing default config named: " + configs[0].Name);
            return configs[0];
        }

        for (int configIndex = 0; configIndex < configs.Length; configIndex++)
        {
            // Names are compared by exact, case-sensitive equality, and with duplicate names the
            // first match in array order wins.
            if (configs[configIndex].Name == configName)
            {
                return configs[configIndex];
            }
        }

        // An unknown name returns null rather than falling back to the first config.
        Debug.LogError("Could not find a config named: " + configName + " in the config array: " + configs);
        return null;
    }
    //---------------------------
}

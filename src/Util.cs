/*
 * Static helpers used across the game; most of them are unrelated to each other beyond sharing
 * this class. Two pieces of static state last for the whole session. The first is a cursor into a
 * fixed list of seeds that GetNextSeed walks round and round. The second is the name of the scene
 * that was active before the last LoadNewScene call, which the scene queries compare against.
 * WarnIfObjectNull turns a lambda into a readable member path and logs a warning when its value is
 * null or a destroyed Unity object. The rest are geometry and mesh measures, component and
 * PlayerPrefs helpers, random wrappers and debug drawing.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

using UnityEngine.UI;
//------------------------------------
//Helper functions
//------------------------------------
public static class Util
{
    //------------------------------------
    //A list of 'random' seeds
    static int[] m_RandomSeeds = new int[20] { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 110, 120, 130, 140, 150, 160, 170, 180, 190, 200 };
    /// <summary>
    /// Index of the seed GetNextSeed returns next. The wrap keeps it between 0 and one less than
    /// the array length.
    /// </summary>
    static int m_CurrentSeedIndex = 0;

    //--------------------------------
    //Returns the next seed to use
    //--------------------------------
    static public int GetNextSeed()
    {
        // Returns the seed under the cursor, then advances the cursor, wrapping after the last
        // entry. With 20 seeds, the 21st call returns the first seed again.
        int currentSeed = m_RandomSeeds[m_CurrentSeedIndex];

        m_CurrentSeedIndex++;

        if (m_CurrentSeedIndex >= m_RandomSeeds.Length)
        {
            m_CurrentSeedIndex = 0;
        }

        return currentSeed;
    }
   
    //--------------------------------
    //Shuffle elements in a list
    //--------------------------------
    static public void Shuffle<T>(this IList<T> list)
    {
        // Fisher-Yates shuffle: walking n down from the end, each slot swaps with a random slot at
        // or before it. The int Random excludes its upper bound, so n + 1 lets k equal n, and an
        // element may stay where it is. Lists with 0 or 1 items are left untouched.
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = Random(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    //--------------------------------
    //Print all the values in a list
    //--------------------------------
    static public void PrintAllValues<T>(this IList<T> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            Debug.Log("Item: " + i + " is: " + list[i]);
        }
    }

    //------------------------------------
    //string returns the name of the scene we last went to.
    //We use multiple scenes to make loading and transitions
    //between scenes smoother.
    //------------------------------------
    static string m_LastLevelLoaded = "NoLevel";

    /// <summary>
    /// "NoLevel" marks that LoadNewScene has not been called yet this session, because the field is
    /// assigned nowhere else.
    /// </summary>
    static public bool IsThisTheFirstSceneWeLoaded()
    {
        //check if first level we loaded as well
        if (m_LastLevelLoaded == "NoLevel")
        {
            return true;
        }
        return false;
    }
    
    //------------------------------------
    static public bool WasThereADifferentSceneLoadedBeforeThis()
    {
        //check if first level we loaded as well
        if (m_LastLevelLoaded == "NoLevel")
        {
            // With no earlier scene recorded, this returns false. Otherwise it returns true only
            // when the active scene's name differs from the one saved at the last LoadNewScene, so
            // reloading the same scene gives false.
            return false;
        }

        //was a different level
        if (SceneManager.GetActiveScene().name != m_LastLevelLoaded)
        {
            return true;
        }
        return false;
    }
    
    //------------------------------------
    static public string GetCurrentSceneNameKey()
    {
        return SceneManager.GetActiveScene().name;
    }
    
    //------------------------------------
    static public void LoadNewScene(string sceneName)
    {
        // The outgoing scene's name is saved before loading, so afterwards it is the name the
        // scene queries compare the new active scene against.
        m_LastLevelLoaded = SceneManager.GetActiveScene().name;
        SceneManager.LoadScene(sceneName);
    }
    
    //------------------------------------
    static public void WarnIfObjectNull(Expression<Func<object>> expression)
    {
        // Builds the member's name from the lambda: () => m_Player.transform.parent gives
        // "m_Player.transform.parent", () => m_Icons[i] gives "m_Icons[]" and a static member
        // gets its class name, e.g. "PickupManager.instance".
        string memberName = "";
        // Walks the expression from the outermost member inward, so each name found is prepended:
        // () => a.b.c yields c, then b.c, then a.b.c.
        Expression part = expression.Body;
        while (part != null)
        {
            string partName = null;
            if (part.NodeType == ExpressionType.Convert || part.NodeType == ExpressionType.ConvertChecked)
            {
                // Value types are boxed to object, which wraps them in a conversion.
                part = ((UnaryExpression)part).Operand;
                continue;
            }
            else if (part is MemberExpression)
            {
                MemberExpression memberPart = (MemberExpression)part;
                partName = memberPart.Member.Name;
                part = memberPart.Expression;
                if (part == null)
                {
                    partName = memberPart.Member.DeclaringType.Name + "." + partName;
                }
            }
            else if (part is MethodCallExpression)
            {
                MethodCallExpression callPart = (MethodCallExpression)part;
                partName = callPart.Method.Name + "()";
                part = callPart.Object;
                if (part == null)
                {
                    partName = callPart.Method.DeclaringType.Name + "." + partName;
                }
            }
            else if (part.NodeType == ExpressionType.ArrayIndex)
            {
                partName = "[]";
                part = ((BinaryExpression)part).Left;
            }
            else
            {
                // The captured 'this' or local variables: the name is complete.
                break;
            }

            // An index marker joins its owner with no dot, giving m_Icons[] rather than
            // m_Icons.[].
            if (memberName.Length == 0 || memberName.StartsWith("["))
            {
                memberName = partName + memberName;
            }
            else
            {
                memberName = partName + "." + memberName;
            }
        }

        object value;
        try
        {
            // The lambda is compiled and run here, so the member is read at the moment of the
            // check, not when the lambda was written.
            value = expression.Compile()();
        }
        catch (Exception)
        {
            // Something on the way to the member is missing, e.g. GetComponent<X>() found
            // nothing before .material, so the member cannot be there either.
            value = null;
        }

        // A destroyed Unity object is not a null reference but compares equal to null, so it is
        // checked with UnityEngine.Object's own operator.
        bool isNull = (value == null);
        if (!isNull && value is UnityEngine.Object)
        {
            isNull = ((UnityEngine.Object)value == null);
        }

        if (isNull)
        {
            Debug.LogWarning("Object " + memberName + " is null. Check it is assigned in the inspector or exists in the scene.");
        }
    }

    //------------------------------------
    static public void SetVisible(GameObject gameObject, bool visible)
    {
        // GetComponentsInChildren covers the object itself and its children, and skips inactive
        // children by default.
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();

        if (renderers != null)
        {
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = visible;
            }
        }
    }

    //------------------------------------
    //Rotate a point around pivot
    //------------------------------------
    static public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
    {        
        // Example: point (1,0,0) about pivot (0,0,0) with angles (0,90,0) gives (0,0,-1).
        Vector3 dir = point - pivot; // get point direction relative to pivot
        dir = Quaternion.Euler(angles) * dir; // rotate it
        point = dir + pivot; // calculate rotated point

        return point;
    }

    //------------------------------------
    static public bool AreTheseTwoVectorsDifferentEnough(Vector2 firstVector, Vector2 secondVector, float differenceFactor)
    {
        // Returns true as soon as either axis differs by strictly more than differenceFactor; the
        // paired branches just take the absolute difference. Example: (0,0) and (0.5,3) with
        // factor 1 fail on x but pass on y, so the result is true.
        if (firstVector.x > secondVector.x)
        {
            if (firstVector.x - secondVector.x > differenceFactor)
            {
                return true;
            }
        }
        else
        {
            if (secondVector.x - firstVector.x > differenceFactor)
            {
                return true;
            }
        }

        if (firstVector.y > secondVector.y)
        {
            if (firstVector.y - secondVector.y > differenceFactor)
            {
                return true;
            }
        }
        else
        {
            if (secondVector.y - firstVector.y > differenceFactor)
            {
                return true;
            }
        }

        return false;
    }

    //------------------------------------
    static public bool AreTheEdgesOfThisTriangleBigEnough(Vector2 firstVector, Vector2 secondVector, Vector2 thirdVector, float minSize)
    {
        // All three vertex pairs must differ enough on at least one axis. The first pair that does
        // not makes the whole result false.
        if (!AreTheseTwoVectorsDifferentEnough(firstVector, secondVector, minSize))
        {
            return false;
        }

        if (!AreTheseTwoVectorsDifferentEnough(secondVector, thirdVector, minSize))
        {
            return false;
        }

        if (!AreTheseTwoVectorsDifferentEnough(firstVector, thirdVector, minSize))
        {
            return false;
        }

        return true;
    }

    //------------------------------------
    static public void DebugDrawColoredRectangle(Vector3 position, float size, Color color)
    {
        // Draws a square in the XY plane with position as its top-left corner, extending size
        // along +x and along -y.
        Debug.DrawLine(position, new Vector3(position.x + size, position.y, position.z), color);
        Debug.DrawLine(position, new Vector3(position.x, position.y - size, position.z), color);
        Debug.DrawLine(new Vector3(position.x, position.y - size, position.z), new Vector3(position.x + size, position.y - size, position.z), color);
        Debug.DrawLine(new Vector3(position.x + size, position.y - size, position.z), new Vector3(position.x + size, position.y, position.z), color);
    }

    //------------------------------------
    static public T CopyComponent<T>(T original, GameObject destination) where T : Component
    {
        // Uses the runtime type, so copying through a base-typed T still copies the derived type's
        // members. A component of that type already on destination is reused rather than a second
        // one being added.
        System.Type type = original.GetType();
        Component copy = destination.GetComponent(type);
        if (!copy)
        {
            copy = destination.AddComponent(type);
        }

        // Copied fields can be restricted with BindingFlags
        FieldInfo[] fields = type.GetFields(); 
        foreach (FieldInfo field in fields)
        {
            if (field.IsStatic)
            {
                continue;
            }
            field.SetValue(copy, field.GetValue(original));
        }

        // Only public properties that can be both read and written are copied. The name property
        // is skipped, so the destination keeps its own object name.
        PropertyInfo[] properties = type.GetProperties();
        foreach (PropertyInfo property in properties)
        {
            //Don't fail on write only properties and name field
            if (!property.CanWrite || !property.CanRead || property.Name == "name")
            {
                continue;
            }
            property.SetValue(copy, property.GetValue(original, null), null);
        }

        return copy as T;
    }

    //------------------------------------
    static public void CopyMeshRendererValues(MeshRenderer source, MeshRenderer target)
    {
        target.shadowCastingMode = source.shadowCastingMode;
        target.receiveShadows = source.receiveShadows;
        // sharedMaterial assigns the same material asset, so both renderers use one material
        // rather than each getting its own instance.
        target.sharedMaterial = source.sharedMaterial;
        target.lightProbeUsage = source.lightProbeUsage;
        target.reflectionProbeUsage = source.reflectionProbeUsage;
        target.probeAnchor = source.probeAnchor;
    }

    //------------------------------------
    static public void GetInterfaces<T>(out List<T> resultList, GameObject objectToSearch) where T : class
    {
        // Collects every MonoBehaviour on the object that implements or derives from T, in
        // GetComponents order. The list is empty, not null, when nothing matches.
        MonoBehaviour[] monoBehaviors = objectToSearch.GetComponents<MonoBehaviour>();
        resultList = new List<T>();

        foreach (MonoBehaviour monoBehavior in monoBehaviors)
        {
            if (monoBehavior is T)
            {
                // The cast goes through object because C# allows no direct conversion from
                // MonoBehaviour to a type parameter constrained only to class.
                resultList.Add((T)(object)monoBehavior);
            }
        }
    }

    //------------------------------------
    static public float Random(float minVal, float maxVal)
    {
        // The float version can return maxVal itself; the int overload below excludes maxVal, so
        // Random(0, 3) gives 0, 1 or 2.
        return UnityEngine.Random.Range(minVal, maxVal);
    }

    //------------------------------------
    static public int Random(int minVal, int maxVal)
    {
        return UnityEngine.Random.Range(minVal, maxVal);
    }

    //------------------------------------
    static public float PerlinNoise(float valX, float valY)
    {
        return Mathf.PerlinNoise(valX, valY);
    }

    //------------------------------------
    static public Vector3 FindCentreOfTriangle(Vector3 point1, Vector3 point2, Vector3 point3)
    {
        // Averaging the three vertices gives the triangle's centroid.
        float x = (point1.x + point2.x + point3.x) / 3;
        float y = (point1.y + point2.y + point3.y) / 3;
        float z = (point1.z + point2.z + point3.z) / 3;
        return new Vector3(x, y, z);
    }

    //------------------------------------
    static public Vector3 CalculateTriangleNormal(Vector3 vert1, Vector3 vert2, Vector3 vert3)
    {
        // The normal's direction follows the winding order of the vertices, so swapping two of
        // them flips it. A degenerate triangle gives a zero vector, since Unity's normalized
        // returns zero for very small vectors.
        Vector3 side1 = vert2 - vert1;
        Vector3 side2 = vert3 - vert1;
        return Vector3.Cross(side1, side2).normalized;
    }

    //------------------------------------
    static public float ReturnLargestFloat(float number1, float number2, float number3)
    {
        float largestVal = number1;

        if (number2 > largestVal)
        {
            largestVal = number2;
        }

        if (number3 > largestVal)
        {
            largestVal = number3;
        }

        return largestVal;
    }

    //------------------------------------
    static public float ReturnSmallestFloat(float number1, float number2, float number3)
    {
        float smallestVal = number1;

        if (number2 < smallestVal)
        {
            smallestVal = number2;
        }

        if (number3 < smallestVal)
        {
            smallestVal = number3;
        }

        return smallestVal;
    }

    //------------------------------------
    static public bool IsTriangleBoundingBoxBelowSizeLimit(Vector3 vert1, Vector3 vert2, Vector3 vert3, float sizeLimit, bool useZ)
    {
        //get bounding box largest and smallest point in x
        float smallestX = ReturnSmallestFloat(vert1.x, vert2.x, vert3.x);
        // Returns true when the triangle is narrow along any one checked axis, not only when the
        // whole box is small. Example: x values 0, 1, 5 span 5, but y values 0, 0.1, 0.2 span 0.2,
        // so a limit of 1 returns true.
        float largestX = ReturnLargestFloat(vert1.x, vert2.x, vert3.x);

        if ((largestX - smallestX) < sizeLimit)
        {
            return true;
        }

        //get bounding box largest and smallest point in y
        float smallestY = ReturnSmallestFloat(vert1.y, vert2.y, vert3.y);
        float largestY = ReturnLargestFloat(vert1.y, vert2.y, vert3.y);

        if ((largestY - smallestY) < sizeLimit)
        {
            return true;
        }

        //get bounding box largest and smallest point in z
        if (useZ)
        {
            // z is only tested when useZ is set, so flat triangles whose vertices share a z are
            // not reported small on that axis.
            float smallestZ = ReturnSmallestFloat(vert1.z, vert2.z, vert3.z);
            float largestZ = ReturnLargestFloat(vert1.z, vert2.z, vert3.z);

            if ((largestZ - smallestZ) < sizeLimit)
            {
                return true;
            }
        }

        return false;
    }

    //------------------------------------
    static public bool IsAnyEdgeOfTriangleAboveSize(Vector3 vert1, Vector3 vert2, Vector3 vert3, float sizeThreshold)
    {
        // An edge counts only when it is strictly longer than the threshold; an edge exactly at
        // the threshold does not.
        float firstSize = Vector3.Distance(vert1, vert2);
        if (firstSize > sizeThreshold)
        {
            return true;
        }

        float secondSize = Vector3.Distance(vert2, vert3);
        if (secondSize > sizeThreshold)
        {
            return true;
        }

        float thirdSize = Vector3.Distance(vert3, vert1);
        if (thirdSize > sizeThreshold)
        {
            return true;
        }

        return false;
    }

    //------------------------------------
    static public void DebugLogMeshVertices(Mesh mesh)
    {
        Debug.Log("Mesh: " + mesh.name + " has " + mesh.vertices.Length + " vertices");
    }

    //------------------------------------
    static public float CalculateArea(Mesh mesh)
    {
        float area = 0;
        // Reads the index buffer three entries at a time, one triangle each. Half the length of
        // the cross product of two edges is that triangle's area. Example: (0,0,0), (1,0,0),
        // (0,1,0) has a cross magnitude of 1, so it adds 0.5. The total is in the mesh's local
        // units.
        for (int i = 0; i < mesh.triangles.Length; i += 3)
        {
            Vector3 corner = mesh.vertices[mesh.triangles[i]];
            Vector3 a = mesh.vertices[mesh.triangles[i + 1]];
            Vector3 b = mesh.vertices[mesh.triangles[i + 2]];
            Vector3 cross = Vector3.Cross(corner - a, corner - b);
            area += cross.magnitude * 0.5f;
        }
        return area;
    }

    //---------------------------
    static public Transform FindDescendentTransform(this Transform searchTransform, string descendantName)
    {
        // Searches depth-first in child order: a child's whole subtree is searched before its
        // later siblings, and the first matching name wins. The starting transform itself is never
        // compared, and the result is null when nothing matches.
        Transform foundDescendant = null;
        var count = searchTransform.childCount;

        for (int i = 0; i < count; i++)
        {
            var child = searchTransform.GetChild(i);
            if (child.name != descendantName && child.childCount > 0)
            {
                Transform searchResult = FindDescendentTransform(child, descendantName);

                if (searchResult == null)
                {
                    continue;
                }

                foundDescendant = searchResult;
                break;
            }
            else if (child.name != descendantName && child.childCount <= 0)
            {
                continue;
            }
            else
            {
                foundDescendant = child;
                break;
            }
        }
        return foundDescendant;
    }

    //------------------------------------
    static public float GetAnimationClipLength(Animator animator, string clipName)
    {
        // Returns the length in seconds of the first clip with that name. An unknown name logs a
        // warning and returns 0.
        RuntimeAnimatorController ac = animator.runtimeAnimatorController;

        for (int i = 0; i < ac.animationClips.Length; i++)
        {
            if (ac.animationClips[i].name == clipName)
            {
                return ac.animationClips[i].length;
            }
        }
        Debug.LogWarning("Could not find anim clip named " + clipName + " in animator: " + animator.name);
        return 0.0f;
    }

    //------------------------------------
    static public void CreateDebugVisualAtPoint(Vector3 position, float scale)
    {
        // Creates a cube at the given position, scaled uniformly by scale and named so it can be
        // spotted in the hierarchy.
        GameObject debugVisual = GameObject.CreatePrimitive(PrimitiveType.Cube);
        debugVisual.transform.position = position;
        debugVisual.transform.localScale = new Vector3(scale, scale, scale);
        debugVisual.name = "Debug_cube";

        Renderer rend = debugVisual.GetComponent<Renderer>();
        rend.material = null;
        Debug.LogWarning("This should never happen outside of debugging!");
    }

    //------------------------------------
    static public int GetPrefOrCreateIfNotExist(string playerPrefKey, int defaultVal)
    {
        int playerPref;

        // A missing key is written with the default, so later reads return that same value. The
        // float and string overloads below follow the same pattern.
        bool prefExists = PlayerPrefs.HasKey(playerPrefKey);

        if (prefExists)
        {
            playerPref = PlayerPrefs.GetInt(playerPrefKey);
        }
        else
        {
            Debug.LogWarning("Trying to get key " + playerPrefKey + " from player prefs but doesn't exist. Creating new entry with val: " + defaultVal);
            PlayerPrefs.SetInt(playerPrefKey, defaultVal);
            playerPref = defaultVal;
        }

        return playerPref;
    }

    //------------------------------------
    static public float GetPrefOrCreateIfNotExist(string playerPrefKey, float defaultVal)
    {
        float playerPref;

        bool prefExists = PlayerPrefs.HasKey(playerPrefKey);

        if (prefExists)
        {
            playerPref = PlayerPrefs.GetFloat(playerPrefKey);
        }
        else
        {
            Debug.LogWarning("Trying to get key " + playerPrefKey + " from player prefs but doesn't exist. Creating new entry with val: " + defaultVal);
            PlayerPrefs.SetFloat(playerPrefKey, defaultVal);
            playerPref = defaultVal;
        }

        return playerPref;
    }

    //------------------------------------
    static public string GetPrefOrCreateIfNotExist(string playerPrefKey, string defaultVal)
    {
        string playerPref;

        bool prefExists = PlayerPrefs.HasKey(playerPrefKey);

        if (prefExists)
        {
            playerPref = PlayerPrefs.GetString(playerPrefKey);
        }
        else
        {
            Debug.LogWarning("Trying to get key " + playerPrefKey + " from player prefs but doesn't exist. Creating new entry with val: " + defaultVal);
            PlayerPrefs.SetString(playerPrefKey, defaultVal);
            playerPref = defaultVal;
        }

        return playerPref;
    }
}

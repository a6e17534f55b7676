using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds the UI styles and applies them to every UIStyler, at start and again after each scene
/// load, so a change to a style here shows on every element that names it.
/// </summary>
public class P_UIStyleManager : MonoBehaviour
{
    private static P_UIStyleManager _instance = null;
    public static P_UIStyleManager instance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private UIStyle[] m_UIStyles;

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        SceneManager.sceneLoaded += HandleEventSceneLoaded;
        RefreshAllStyles();
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= HandleEventSceneLoaded;
    }

    /// <summary>
    /// Applies the element's named style to the Text and Image on its GameObject. An unknown name
    /// leaves the element as it is.
    /// </summary>
    public void SetStyleOfElement(UIStyler element)
    {
        UIStyle style = GetStyleFromName(element.m_UIStyleName);
        if (style == null)
        {
            Debug.LogWarning("No UI style named: " + element.m_UIStyleName + " for element: " + element.name + ", leaving it unstyled");
            return;
        }

        Text text = element.GetComponent<Text>();
        if (text != null)
        {
            text.color = style.m_TextColour;
        }
        Image image = element.GetComponent<Image>();
        if (image != null)
        {
            image.color = style.m_ImageColour;
        }
    }

    /// <summary>
    /// Restyles every UIStyler in the loaded scenes.
    /// </summary>
    public void RefreshAllStyles()
    {
        UIStyler[] stylers = FindObjectsOfType<UIStyler>();
        for (int i = 0; i < stylers.Length; i++)
        {
            stylers[i].RefreshStyle();
        }
    }

    private UIStyle GetStyleFromName(string styleName)
    {
        if (m_UIStyles == null)
        {
            return null;
        }
        for (int i = 0; i < m_UIStyles.Length; i++)
        {
            if (m_UIStyles[i] != null && m_UIStyles[i].m_StyleName == styleName)
            {
                return m_UIStyles[i];
            }
        }
        return null;
    }

    private void HandleEventSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        RefreshAllStyles();
    }
}

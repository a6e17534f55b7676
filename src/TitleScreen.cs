/*
 * Runs the title screen and also serves as the fade overlay during scene loads. On start it plays
 * a timed logo fade-in that a tap can cut short. On a fresh start the tap fades to white and
 * starts the game intro; otherwise it fades the overlay out and raises a static event. Other code
 * calls LoadingScreenFadeIn and LoadingScreenFadeOut and waits for the returned duration. A
 * scene-loaded handler points the shared canvas at the right camera for each scene, and OnDestroy
 * removes it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class TitleScreen : UIGroup 
{
    [SerializeField] private UnityEngine.Canvas m_CanvasMenuAndGame;

    [SerializeField] private UIGroup m_UIGroupTitleScreen;
    /// <summary>
    /// Holds the skip content; it is shown at Start and hidden when the screen is reused as a
    /// loading fade.
    /// </summary>
    [SerializeField] private UIGroup m_UIGroupRequirePlayerToSkip;

    [SerializeField] private Text m_TextTapToContinue;
    [SerializeField] private Image m_WhiteFade;
    [SerializeField] private Button m_ButtonSkipScreen;

    [SerializeField] private UIGroup m_UIGroupPellaToLogo;
    [SerializeField] private UIGroup m_UIGroupHangLineLogo;

    [SerializeField] private UIGroup m_UIGroupPresentsText;
    [SerializeField] private UIGroup m_UIGroup_AGameByVallaNixText;
    [SerializeField] private UIGroup m_UIGroup_TapToContinueText;

    [SerializeField] private ParticleSystem m_ParticlesFadingSnow1;
    [SerializeField] private ParticleSystem m_ParticlesFadingSnow2;

    [SerializeField] private float m_FadeToWhiteDuration = 0.4f;

    [SerializeField] private float m_FadeInTimeWhenLoadingMenu = 0.5f;
    [SerializeField] private float m_FadeOutTimeWhenLoadingMenu = 1.0f;

    [SerializeField] private float m_FadeInTimeWhenLoadingGameLevel = 0.5f;
    [SerializeField] private float m_FadeOutTimeWhenLoadingGameLevel = 0.5f;

    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_TextTapToContinue);
        Util.WarnIfObjectNull(() => m_WhiteFade);
        Util.WarnIfObjectNull(() => m_CanvasMenuAndGame);
        Util.WarnIfObjectNull(() => m_ParticlesFadingSnow1);
        Util.WarnIfObjectNull(() => m_ParticlesFadingSnow2);
        Util.WarnIfObjectNull(() => m_UIGroupPellaToLogo);
        Util.WarnIfObjectNull(() => m_UIGroupHangLineLogo);
        Util.WarnIfObjectNull(() => m_UIGroupPresentsText);
        Util.WarnIfObjectNull(() => m_UIGroup_AGameByVallaNixText);
        Util.WarnIfObjectNull(() => m_UIGroup_TapToContinueText);
    }
    protected override void Start()
    {
        base.Start();

        m_UIGroupRequirePlayerToSkip.SetActiveState(true);

        // Outside the main menu scene the screen starts hidden, but the logo coroutine below still
        // starts.
        if (Util.GetCurrentSceneNameKey() != ReadSceneNames.instance.m_MainMenuSceneName)
        {
            SetActiveState(false);
        }

        // Started by name so Button_TappedToSkip can stop it with StopCoroutine(string), which
        // only stops coroutines started by name.
        StartCoroutine("CR_FadeInLogosOneByOneOnInitialShow");

        // The event is static, so the matching removal in OnDestroy stops a destroyed screen from
        // being called.
        SceneManager.sceneLoaded += HandleEventSceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= HandleEventSceneLoaded;
    }

    public void Button_TappedToSkip()
    {
        // Disabling the button means further taps cannot start a second exit sequence.
        m_ButtonSkipScreen.enabled = false;
        StopCoroutine("CR_FadeInLogosOneByOneOnInitialShow");

        m_ParticlesFadingSnow1.Stop();
        m_ParticlesFadingSnow2.Stop();

        // A fresh start goes through the white fade into the game intro; otherwise the overlay
        // fades out and the exit event is raised.
        if (P_GameManager.instance.m_FreshStart)
        {
            StartCoroutine("CR_LoadLevelAfterDelay");
        }
        else
        {
            StartCoroutine("CR_FadeOutAndInformGameManager");
        }
    }
    IEnumerator CR_FadeOutAndInformGameManager()
    {
        // false picks the menu fade-out time (1 second by default), and the wait matches it, so
        // the event fires once the fade ends.
        float fadeDuration = LoadingScreenFadeOut(false);

        yield return new WaitForSeconds(fadeDuration);
        SendEventTitleScreenExitedDirectlyFromFreshStart();
    }

    IEnumerator CR_FadeInLogosOneByOneOnInitialShow()
    {
        yield return new WaitForSeconds(0.1f);

        SendEventInitialTitleScreenShown();

        m_UIGroupPellaToLogo.SetActiveStateWithFade(true, 1.0f);
        m_UIGroupHangLineLogo.SetActiveStateWithFade(true, 1.0f);

        m_ParticlesFadingSnow1.Play();
        m_ParticlesFadingSnow2.Play();

        // Timeline from the shown event: logos fade over 0 to 1 s, the text over 0.5 to 2.5 s, and
        // the tap prompt over 3 to 4 s.
        yield return new WaitForSeconds(0.5f);

        m_UIGroupPresentsText.SetActiveStateWithFade(true, 2.0f);
        m_UIGroup_AGameByVallaNixText.SetActiveStateWithFade(true, 2.0f);

        yield return new WaitForSeconds(2.5f);

        m_UIGroup_TapToContinueText.SetActiveStateWithFade(true, 1.0f);
    }

    IEnumerator CR_LoadLevelAfterDelay()
    {
        m_WhiteFade.enabled = true;
        // A zero-duration fade sets alpha to 0 at once, so the fade to white always starts from
        // clear.
        m_WhiteFade.CrossFadeAlpha(0, 0, true);
        m_WhiteFade.CrossFadeAlpha(1f, m_FadeToWhiteDuration, true);

        yield return new WaitForSeconds(m_FadeToWhiteDuration);

        // The intro starts while the screen is fully white, which hides the switch.
        P_GameManager.instance.StartGameIntro();

        yield return new WaitForSeconds(0.1f);

        // Title content is hidden so only the white layer remains as it fades out over the new
        // content.
        m_UIGroupTitleScreen.SetActiveState(false);
        m_WhiteFade.CrossFadeAlpha(0, m_FadeOutTimeWhenLoadingGameLevel, true);

        yield return new WaitForSeconds(m_FadeOutTimeWhenLoadingGameLevel);
        // Title content is restored before the whole screen is hidden, so a later show displays it
        // again.
        m_UIGroupTitleScreen.SetActiveState(true);

        SetActiveState(false);
        m_WhiteFade.enabled = false;
    }

    public float LoadingScreenFadeIn(bool loadingGameLevel)
    {
        // Skip content is hidden so the overlay appears as a plain loading screen.
        m_UIGroupRequirePlayerToSkip.SetActiveState(false);

        // Returns the chosen duration so callers can wait it out; both fade-in defaults are 0.5 s.
        float fadeTime = m_FadeInTimeWhenLoadingMenu;
        if (loadingGameLevel)
        {
            fadeTime = m_FadeInTimeWhenLoadingGameLevel;
        }

        SetActiveStateWithFade(true, fadeTime);


        return fadeTime;
    }
    public float LoadingScreenFadeOut(bool loadingGameLevel)
    {
        float fadeTime = m_FadeOutTimeWhenLoadingMenu;
        if (loadingGameLevel)
        {
            fadeTime = m_FadeOutTimeWhenLoadingGameLevel;
        }

        SetActiveStateWithFade(false, fadeTime);

        return fadeTime;
    }

    /// <summary>
    /// The main menu uses Camera.main. Other scenes need an object tagged UICamera with a Camera.
    /// Otherwise the canvas keeps its previous camera, and only a warning is logged.
    /// </summary>
    void HandleEventSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        string sceneName = scene.name;

        if (sceneName == ReadSceneNames.instance.m_MainMenuSceneName)
        {
            m_CanvasMenuAndGame.worldCamera = Camera.main;
        }
        else
        {
            GameObject uiCamObj = GameObject.FindGameObjectWithTag("UICamera");
            if (uiCamObj != null)
            {
                Camera camera = uiCamObj.GetComponent<Camera>();
                if (camera != null)
                {
                    m_CanvasMenuAndGame.worldCamera = camera;
                }
                else
                {
                    Debug.LogWarning("No Camera found on uiCamera object, cannot make title screen canvas use correct post pro");
                }
            }
            else
            {
                Debug.LogWarning("No game object with ui camera tag exists, cannot make title screen canvas use correct post processing");
            }
        }
    }

    // EVENT DELEGATES STUFF
    public delegate void TitleScreenAction();

    // Static Event
    public static event TitleScreenAction OnTitleScreenExitedDirectlyFromFreshStart;

    //Method used to fire the event
    public void SendEventTitleScreenExitedDirectlyFromFreshStart()
    {
        // Skips raising when nobody has subscribed, since invoking a null delegate throws.
        if (OnTitleScreenExitedDirectlyFromFreshStart != null)
        {
            OnTitleScreenExitedDirectlyFromFreshStart();
        }
    }

    public static event TitleScreenAction OnInitialTitleScreenShown;

    public void SendEventInitialTitleScreenShown()
    {
        if (OnInitialTitleScreenShown != null)
        {
            OnInitialTitleScreenShown();
        }
    }
}

/*
 * A debug overlay that collects diagnostic text from other scripts into two UI text panels, and
 * offers actions, referenced from the debug level buttons, that toggle rendering features, scene
 * objects, player components, time scale and level flow. Callers append lines through the two
 * AddDebugTextLine methods, which write into string buffers and set flags. Update copies each
 * flagged buffer into its Text component once per frame and then empties it. The updating panel
 * accepts text only until EndDebugTextOutputThisFrame is called for the current mode, and Update
 * opens it again each frame. Level-flow actions reach other systems through static events.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Linq.Expressions;
using UnityEngine.PostProcessing;

public class DebugHud : UIGroup
{
    /// <summary>
    /// The first DebugHud to run Awake becomes the instance, and any later one destroys its own
    /// GameObject.
    /// </summary>
    private static DebugHud _instance = null; //make the DebugHud a singleton
    public static DebugHud instance { get { return _instance; } }

    private PlayerController            m_Player;
    /// <summary>
    /// Set when a buffer gets text and cleared when Update displays it, so on frames with no new
    /// text each panel keeps showing its last contents.
    /// </summary>
    private bool                        m_PanelLastingNewTextAddedThisFrame;
    private bool                        m_PanelUpdatingNewTextAddedThisFrame;
    /// <summary>
    /// Opened by Update each active frame and closed by EndDebugTextOutputThisFrame, so updating
    /// lines sent after the close are dropped until the next Update.
    /// </summary>
    private bool                        m_AcceptingMoreInputThisFrame;   
    /// <summary>
    /// Captured in Awake so ToggleSkyDome can put back the camera's original clear mode.
    /// </summary>
    private CameraClearFlags            m_CameraClearFlagsBackup;
    /// <summary>
    /// These scene objects are found by name the first time their toggle runs and stay cached
    /// afterwards.
    /// </summary>
    private GameObject                  m_BackgroundMountains;
    private GameObject                  m_PlayerCharacter;
    private GameObject                  m_LayerSnow;
    private GameObject                  m_LayerRockBackWall;
    private GameObject                  m_LayerFrontRocks;
    /// <summary>
    /// Captured in Awake; ToggleLowResolution scales from it and restores it.
    /// </summary>
    private Resolution                  m_ScreenResBackup;  

    //SERIALIZED VARIABLES
    [SerializeField] private Text            m_DebugTextLasting;
    [SerializeField] private Text            m_DebugTextUpdating;

    //VARIABLES FOR DEBUG LEVEL CODE
    private bool                        m_PostProcessEffectsOn = true;
    private bool                        m_SkyDomeOn = true;
    private bool                        m_BackgroundMountainsOn = true;
    private bool                        m_PlayerCharacterOn = true;
    public bool                         m_LowResolutionMode       { get; private set; }

    //VARIABLES FOR INFO PANEL DISPLAY TEXT
    private string                      m_TextToDisplayInPanelLasting = "No text created yet";
    private string                      m_TextToDisplayInPanelUpdating = "No text created yet";
    public DebugMode                    m_DebugMode     { get; private set; }
    //we don't save this information because we don't want the player to be able
    //to restart the level / reload the game and have the debug mode set automatically
    public bool                         m_ForceCameraToFollowExactly    { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        if (m_DebugTextLasting == null)
            Debug.LogError("Deubg info panel has not been setup correctly, m_DebugTextGeneral is null, check the deubg canvas");
        if (m_DebugTextUpdating == null)
            Debug.LogError("Deubg info panel has not been setup correctly, m_DebugTextGrapple is null, check the deubg canvas");
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
            Destroy(gameObject);

        // Low resolution mode starts off, matching the backed-up resolution.
        m_ScreenResBackup   = Screen.currentResolution;
        m_LowResolutionMode = false;

        m_CameraClearFlagsBackup    = Camera.main.clearFlags;

        // The player is used as the reference point for the nearest-animal search and as the owner
        // of the grapple components that are toggled.
        m_Player = FindObjectOfType<PlayerController>();
        Util.WarnIfObjectNull(() => m_Player);
    }

    protected override void Start()
    {
        base.Start();

        // In a full release build the HUD turns itself off, which also sets the debug mode to
        // None.
        if (P_GameManager.instance.IsFullReleaseBuild())
            SetActiveState(false);
    }

    void Update()
    {
        //get and show the state of the nearest animal
        if (m_GroupActive == true)
        {
            if (m_DebugMode == DebugMode.Animals)
            {
                Animal nearestAnimal = null;
                // Starting distance for the search, so an animal farther than this is never
                // picked.
                float nearestDist = 99999.0f;
                Animal[] animals = FindObjectsOfType<Animal>();
                foreach (Animal animal in animals)
                {
                    // The flag is cleared on every animal, dead ones too, so at most the single
                    // nearest living animal shows its info.
                    animal.m_ShowDebugInfoForThisAnimal = false;

                    float distToPlayer = (Vector3.Distance(m_Player.transform.position, animal.transform.position));
                    // Strict less-than means that on equal distances the animal found first is
                    // kept.
                    if(distToPlayer < nearestDist && animal.m_Alive == true)
                    {
                        nearestAnimal = animal;
                        nearestDist = distToPlayer;
                    }
                }

                if (nearestAnimal != null)
                {
                    nearestAnimal.m_ShowDebugInfoForThisAnimal = true;
                }
            }

            if (m_PanelLastingNewTextAddedThisFrame)
            {
                // The buffer is emptied after display, so the next frame's text replaces this text
                // instead of adding to it.
                m_DebugTextLasting.text = m_TextToDisplayInPanelLasting;
                m_TextToDisplayInPanelLasting = string.Empty;
                m_PanelLastingNewTextAddedThisFrame = false;
            }
            if (m_PanelUpdatingNewTextAddedThisFrame)
            {
                m_DebugTextUpdating.text = m_TextToDisplayInPanelUpdating;
                m_TextToDisplayInPanelUpdating = string.Empty;
                m_PanelUpdatingNewTextAddedThisFrame = false;
            }

            // This reopens the updating panel for the next round of input; it only happens while
            // the group is active.
            m_AcceptingMoreInputThisFrame = true;
        }
    }

    public override void SetActiveState(bool switchOn)
    {
        base.SetActiveState(switchOn);

        // Switching the HUD on always starts in Grapple mode, and switching it off sets None.
        if(switchOn == true)
            m_DebugMode = DebugMode.Grapple;
        else
            m_DebugMode = DebugMode.None;
    }

    #region Functions that deal with the lasting and updating text elements

    public void AddDebugTextLineUpdate(string text)
    {
        //only update if this element's debug mode state is active 
        if(m_AcceptingMoreInputThisFrame == true)
        {
            // Each line ends with a newline, and lines build up until Update shows and clears
            // them.
            m_TextToDisplayInPanelUpdating += (text + "\n");
            m_PanelUpdatingNewTextAddedThisFrame = true;
        }
    }

    //by default the panel lasting text shows the current time stamp
    public void AddDebugTextLineLasting(string text)
    {
        // Only the first line since the last display gets the time stamp prefix, so every line
        // added before the next Update shares one stamp, e.g. "12.345: first\nsecond\n".
        if(m_PanelLastingNewTextAddedThisFrame == false)
        {
            m_TextToDisplayInPanelLasting = Time.time.ToString("F3") + ": ";
        }

        m_TextToDisplayInPanelLasting += (text + "\n");
        m_PanelLastingNewTextAddedThisFrame = true;                
    }

    public void EndDebugTextOutputThisFrame(DebugMode debugMode)
    {
        //only stop accepting input if this was the text the system expects
        if(m_DebugMode == debugMode)
            m_AcceptingMoreInputThisFrame = false;
    }

    #endregion

    #region REFERENCED FROM THE DEBUG LEVEL BUTTONS
    public delegate void DebugHudAction();
    public static event DebugHudAction OnFakeLevelComplete;
    private void SendEventFakeLevelComplete()
    {
        // The null check skips the call when nothing has subscribed.
        if (OnFakeLevelComplete != null)
            OnFakeLevelComplete();
    }
    public static event DebugHudAction OnSkipToEndScreen;
    private void SendEventSkippedToEndScreen()
    {
        if (OnSkipToEndScreen != null)
            OnSkipToEndScreen();
    }
    public static event DebugHudAction OnAutoPressContinue;
    private void SendEventAutoPressedContinue()
    {
        if (OnAutoPressContinue != null)
            OnAutoPressContinue();
    }

    /// <summary>
    /// An int overload lets UI events pass the mode; the cast does not check that the number is a
    /// defined DebugMode.
    /// </summary>
    public void ChangeDebugMode(int newMode)
    {
        ChangeDebugMode((DebugMode) newMode);
    }

    public void ChangeDebugMode(DebugMode newMode)
    {
        m_DebugMode = newMode;
    }

    public void SetTimeScale(float newTimeScale)
    {
        LevelManager.instance.SetTimeScale(newTimeScale);
    }

    public void SkipToEndScreen()
    {
        SendEventSkippedToEndScreen();
    }

    public void PretendPlayerCompletedLevel()
    {
        // The coroutine is started by its name, so the string must match the method name exactly.
        StartCoroutine("CR_DelayedCompleteLevel");
    }

    public void ToggleCameraFixedFollowMode()
    {
        m_ForceCameraToFollowExactly = !m_ForceCameraToFollowExactly;
    }

    public void ToggleFog()
    {
        RenderSettings.fog = !RenderSettings.fog;
    }

    public void ToggleOcclusionCulling()
    {
        Camera.main.useOcclusionCulling = !Camera.main.useOcclusionCulling;
    }

    public void ToggleLowResolution()
    {
        Debug.Log("Current resolution is width: " + Screen.currentResolution.width + ", height: " + Screen.currentResolution.height + ", refresh: " + Screen.currentResolution.refreshRate);

        // The low mode keeps the backed-up aspect ratio at 1280 rows, e.g. a 3840x2160 backup
        // gives ratio 1.6875 and width floor(3840/1.6875) = 2275; a backup shorter than 1280 rows
        // gives a larger size instead.
        int lowResHeight = 1280;

        //flip the resolution mode
        if (m_LowResolutionMode == false)
        {
            m_LowResolutionMode = true;
            float ratio = (float)m_ScreenResBackup.height / (float)lowResHeight;
            int newWidth = (int)Mathf.Floor(m_ScreenResBackup.width / ratio);
            Screen.SetResolution(newWidth, lowResHeight, true);
        }
        else
        {
            m_LowResolutionMode = false;
            // Turning it off goes back to the resolution stored in Awake, not to the one in use
            // just before.
            Screen.SetResolution(m_ScreenResBackup.width, m_ScreenResBackup.height, true);
        }

        Debug.Log("New resolution is width: " + Screen.currentResolution.width + ", height: " + Screen.currentResolution.height + ", refresh: " + Screen.currentResolution.refreshRate);
    }

    //we need to wait end of frame to see the accurate level status, and pretend we completed this level
    private IEnumerator CR_DelayedCompleteLevel()
    {
        // Time scale is restored first, then the completion and end-screen events fire in this
        // frame, and the continue event waits until the end of the frame.
        LevelManager.instance.ReturnToDefaultTimeScale();
        SendEventFakeLevelComplete();
        SendEventSkippedToEndScreen();
        yield return new WaitForEndOfFrame();
        SendEventAutoPressedContinue();
    }

    public void TogglePostProcessEffects()
    {
        // The flag flips even when no PostProcessingBehaviour is found on the tagged camera.
        m_PostProcessEffectsOn = !m_PostProcessEffectsOn;

        GameObject cameraRig = GameObject.FindGameObjectWithTag("UICamera");
        PostProcessingBehaviour ppbComponent = cameraRig.GetComponent<PostProcessingBehaviour>();
        if (ppbComponent != null)
            ppbComponent.enabled = m_PostProcessEffectsOn;
    }

    public void ToggleHUDTemporarily()
    {
        StartCoroutine("CR_ToggleCanvasesThenTurnBackOn");
    }

    private IEnumerator CR_ToggleCanvasesThenTurnBackOn()
    {
        // Only the canvases found at this moment are switched off and back on, so canvases created
        // during the wait are not affected.
        Canvas[] canvases = FindObjectsOfType<Canvas>();

        foreach (Canvas c in canvases)
            c.enabled = false;

        // WaitForSeconds counts scaled time, so a changed time scale changes how long the HUD
        // stays hidden.
        yield return new WaitForSeconds(10);

        foreach (Canvas c in canvases)
            c.enabled = true;

        Hud hud = FindObjectOfType<Hud>();
        if (hud == null)
        {
            Debug.LogError("Couldn't find hud object in scene");
            yield break;
        }
        // After the canvases return, the Hud is switched on explicitly as well.
        hud.SetActiveState(true);
    }

    public void ToggleSkyDome()
    {
        // The flag rather than the camera is the source of state; SolidColor replaces the sky
        // dome, and the backup from Awake restores it.
        if (m_SkyDomeOn)
        {
            Camera.main.clearFlags = CameraClearFlags.SolidColor;
        }
        else
        {
            Camera.main.clearFlags = m_CameraClearFlagsBackup;
        }
        m_SkyDomeOn = !m_SkyDomeOn;
    }

    public void ToggleBackgroundMountains()
    {
        // GameObject.Find only finds active objects, so the reference is cached here so that a
        // hidden object can be shown again later.
        if (m_BackgroundMountains == null)
        {
            m_BackgroundMountains = GameObject.Find("BackgroundScene");
        }
        if (m_BackgroundMountains == null)
        {
            Debug.LogWarning("No background scene of mountains found!");
            return;
        }

        // The on/off state comes from the stored flag, not from the object.
        if (m_BackgroundMountainsOn)
        {
            m_BackgroundMountains.SetActive(false);
        }
        else
        {
            m_BackgroundMountains.SetActive(true);
        }
        m_BackgroundMountainsOn = !m_BackgroundMountainsOn;
    }

    public void TogglePlayerCharacter()
    {
        if (m_PlayerCharacter == null)
        {
            m_PlayerCharacter = GameObject.Find("BaseCharacterRagdoll(Clone)");
        }
        if (m_PlayerCharacter == null)
        {
            Debug.LogWarning("Could not find spawned player ragdoll!");
            return;
        }

        if (m_PlayerCharacterOn)
        {
            m_PlayerCharacter.SetActive(false);
        }
        else
        {
            m_PlayerCharacter.SetActive(true);
        }
        m_PlayerCharacterOn = !m_PlayerCharacterOn;
    }

    public void ToggleLayerRockBackwall()
    {
        if (m_LayerRockBackWall == null)
        {
            m_LayerRockBackWall = GameObject.Find("LayerBack_RockBackWall");
        }
        if (m_LayerRockBackWall == null)
        {
            Debug.LogWarning("Could not find layer rock backwall!");
            return;
        }

        // These layer toggles read activeInHierarchy instead of a flag, so while a parent is
        // inactive each call runs SetActive(true).
        if(m_LayerRockBackWall.activeInHierarchy == true)
        {
            m_LayerRockBackWall.SetActive(false);
        }
        else
        {
            m_LayerRockBackWall.SetActive(true);
        }
    }

    public void ToggleLayerSnow()
    {
        if (m_LayerSnow == null)
        {
            m_LayerSnow = GameObject.Find("LayerMid_SnowSurface");
        }
        if (m_LayerSnow == null)
        {
            Debug.LogWarning("Could not find snow layer!");
            return;
        }

        if (m_LayerSnow.activeInHierarchy == true)
        {
            m_LayerSnow.SetActive(false);
        }
        else
        {
            m_LayerSnow.SetActive(true);
        }
    }

    public void ToggleLayerRockBlockages()
    {
        if (m_LayerFrontRocks == null)
        {
            m_LayerFrontRocks = GameObject.Find("LayerFront_RockBlockages");
        }
        if (m_LayerFrontRocks == null)
        {
            Debug.LogWarning("Could not find layer front rocks!");
            return;
        }

        if (m_LayerFrontRocks.activeInHierarchy == true)
        {
            m_LayerFrontRocks.SetActive(false);
        }
        else
        {
            m_LayerFrontRocks.SetActive(true);
        }
    }

    public void ToggleGrappleScript()
    {
        // Nothing happens if the player has no such component; otherwise its enabled state is
        // flipped.
        GrappleScript grappleScript = m_Player.GetComponent<GrappleScript>();
        if (grappleScript != null)
            grappleScript.enabled = !grappleScript.enabled;
    }

    public void ToggleGrappleLineRender()
    {
        LineRenderer lineRenderer = m_Player.GetComponent<LineRenderer>();
        if (lineRenderer != null)
            lineRenderer.enabled = !lineRenderer.enabled;
    }

    public void ToggleHardShadows()
    {
        // Only the first Light found is changed, cycling its shadows Hard to None to Soft and back
        // to Hard.
        Light light = FindObjectOfType<Light>();
        if (light != null)
        {
            LightShadows ls = LightShadows.Hard;
            switch (light.shadows)
            {
                case LightShadows.Hard:
                    ls = LightShadows.None;
                    break;
                case LightShadows.None:
                    ls = LightShadows.Soft;
                    break;
                case LightShadows.Soft:
                    ls = LightShadows.Hard;
                    break;
            }
            light.shadows = ls;
        }
    }
    #endregion
}

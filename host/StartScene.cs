// Builder of the main menu scene (StartScene): the persistent managers, the title screen on the shared canvas, the
// map (MapZoneManager, three zones of three level markers each and the endless zone), the level menu with its
// prefabs, the launcher, popups, settings, sound options, currency shop, debug menu, main camera and event system.
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Scenes;

namespace Host
{
    public static class StartScene
    {
        // Zone layout on the map: zone i is centred at (0, i * ZoneSpacing); the endless peak sits above them.
        public const float ZoneSpacing = 30f;
        public static readonly int[] UnlockCosts = { 0, 200, 400 };
        public static readonly Vector3 EndlessPeakPosition = new Vector3(0f, 3 * ZoneSpacing, 0f);

        public static void Build()
        {
            BuildManagers();
            BuildCamera();
            Obj("EventSystem", null).AddComponent<EventSystem>();
            BuildMap();
            BuildMenus();
        }

        // The managers the game keeps across scenes (each makes itself DontDestroyOnLoad; a copy from a later load of
        // this scene destroys itself).
        static void BuildManagers()
        {
            Make<SoundManager>("SoundManager", null);
            Make<ReadSceneNames>("ReadSceneNames", null);

            // The shared canvas of menus and game, kept with the game manager: the title and loading screen, the
            // fake advert and the warning message.
            GameObject gameManager = Obj("GameManager", null);
            GameObject sharedCanvas = Obj("CanvasMenuAndGame", gameManager.transform, true);
            Canvas canvas = sharedCanvas.AddComponent<Canvas>();
            TitleScreen title = Make<TitleScreen>("TitleScreen", sharedCanvas.transform, "m_CanvasMenuAndGame", canvas, "m_ActiveOnStartup", true);
            Button skip = title.transform.Find("m_ButtonSkipScreen").GetComponent<Button>();
            skip.onClick.AddListener(title.Button_TappedToSkip);
            SceneFields.Set(title.transform.Find("m_UIGroupTitleScreen").GetComponent<UIGroup>(), "m_ActiveOnStartup", true);
            title.transform.Find("m_TextTapToContinue").gameObject.AddComponent<Localize>().mTerm = "TitleScreen_TapToContinue";
            Make<FakeAdvert>("FakeAdvert", sharedCanvas.transform);
            Make<UIWarningMessage>("UIWarningMessage", sharedCanvas.transform);
            // m_FullDebugLogging makes the game log every level's and zone's state as it checks the loaded data.
            P_GameManager manager = Add<P_GameManager>(gameManager, "m_TitleScreen", title);
            manager.m_FullDebugLogging = true;

            Make<P_EconomyManager>("EconomyManager", null);
            Make<P_AmbienceManager>("AmbienceManager", null);
            Make<P_AdManager>("AdManager", null);
            Make<P_AnalyticsManager>("AnalyticsManager", null);
            Make<P_PurchaseManager>("PurchaseManager", null);
            Make<LeaderboardManager>("LeaderboardManager", null);
            UIStyle title1 = new UIStyle();
            title1.m_StyleName = "Heading";
            Make<P_UIStyleManager>("UIStyleManager", null, "m_UIStyles", new UIStyle[] { title1 });
            ChallengeDifficultyConfig[] configs = new ChallengeDifficultyConfig[3];
            for (int i = 0; i < 3; i++)
            {
                configs[i] = new ChallengeDifficultyConfig();
                configs[i].m_TimeLimit = 40f - 10f * i;
                configs[i].m_InjuryLimit = 3 - i;
                configs[i].m_Reward = 50 * (i + 1);
            }
            ChallengeBuilder challenges = Make<ChallengeBuilder>("ChallengeBuilder", null,
                "m_NumCompletedLevelsToMakeIntoChallenges", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(3f, 1f), new Keyframe(9f, 3f)));
            challenges.m_ChallengeConfigs = configs;
        }

        static void BuildCamera()
        {
            Camera camera = Make<Camera>("Main Camera", null);
            camera.gameObject.tag = "MainCamera";
            camera.orthographic = true;
            camera.orthographicSize = 65f;
            camera.transform.position = new Vector3(0f, 45f, -10f);
            Make<FMODUnity.StudioListener>("StudioListener", camera.transform);
        }

        // MapZoneManager's array order is the zone index and the order levels are given to markers (zone by zone,
        // marker by marker, in the LevelNames order). Zone i links to zone i + 1.
        static void BuildMap()
        {
            GameObject map = Obj("Map", null);
            MapZone[] zones = new MapZone[3];
            for (int i = 0; i < zones.Length; i++)
            {
                GameObject zoneObject = Obj("MapZone_" + (i + 1), map.transform);
                zoneObject.transform.position = new Vector3(0f, i * ZoneSpacing, 0f);
                zoneObject.AddComponent<MeshRenderer>();
                zoneObject.AddComponent<BoxCollider2D>().size = new Vector2(24f, 24f);
                LevelMarker[] markers = new LevelMarker[3];
                for (int j = 0; j < markers.Length; j++)
                {
                    markers[j] = Make<LevelMarker>("LevelMarker_" + (i + 1) + "_" + (j + 1), zoneObject.transform,
                        "m_ColourAvailable", Color.white, "m_ColourLocked", Color.grey);
                    markers[j].transform.localPosition = new Vector3(-6f + 6f * j, -8f + 8f * j, -1f);
                }
                zones[i] = Add<MapZone>(zoneObject);
                zones[i].m_LevelMarkers = markers;
                zones[i].m_UnlockCost = UnlockCosts[i];
                zones[i].m_EnviroType = (EnviroType)i;
            }
            for (int i = 0; i < zones.Length; i++)
                zones[i].m_LinkedMapZones = i + 1 < zones.Length ? new MapZone[] { zones[i + 1] } : new MapZone[0];

            GameObject endless = Obj("MapZoneEndless", map.transform);
            endless.transform.position = EndlessPeakPosition;
            endless.AddComponent<MeshRenderer>();
            endless.AddComponent<BoxCollider2D>().size = new Vector2(24f, 24f);
            Add<MapZoneEndless>(endless);

            MapZoneManager manager = Add<MapZoneManager>(map,
                "m_MaterialPeakAvailable", new Material(Shader.Find("PeakAvailable")),
                "m_MaterialPeakUnavailable", new Material(Shader.Find("PeakUnavailable")),
                "m_PrefabParticleSystemUnlockCelebration", Prefab<ParticleSystem>("UnlockCelebration"));
            manager.m_MapZones = zones;
        }

        static void BuildMenus()
        {
            GameObject canvas = Obj("MainCanvas", null, true);
            canvas.tag = "MainCanvas";
            canvas.AddComponent<Canvas>();
            canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1080f, 1920f);
            // Laid out as a Screen Space - Camera canvas of the map camera (plane distance 10): it fills the camera's
            // view, a canvas unit a screen pixel.
            Camera mapCamera = Camera.main;
            canvas.transform.position = mapCamera.transform.position + mapCamera.transform.forward * 10f;
            canvas.transform.localScale = Vector3.one * (2f * mapCamera.orthographicSize / 1920f);

            // The scrolling map: drags are caught on the viewport image; the content is the whole map.
            GameObject scroll = Obj("MapScrollRect", canvas.transform, true);
            scroll.tag = "MapScrollRect";
            scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(1080f, 1920f);
            RectTransform viewport = (RectTransform)Obj("Viewport", scroll.transform, true).transform;
            viewport.sizeDelta = new Vector2(1080f, 1920f);
            viewport.gameObject.AddComponent<Image>();
            RectTransform content = (RectTransform)Obj("Content", viewport, true).transform;
            content.sizeDelta = new Vector2(1080f, 6000f);
            // The peaks sit in the content, so the map's pans and drags move them.
            Transform map = GameObject.Find("Map").transform;
            while (map.childCount > 0)
                map.GetChild(0).SetParent(content, true);
            ScrollRect scrollRect = Add<ScrollRect>(scroll, "m_Content", content, "m_Viewport", viewport, "m_Horizontal", false);
            Add<ScrollRectMover>(scroll, "m_MaskTransform", viewport);

            // The level menu's prefabs (LevelMenu spawns one panel a zone and a level, and the endless panel).
            LevelStarRating starRating = Prefab<LevelStarRating>("StarRatingPanel", "m_Prefab_StarIcon", Prefab<StarIcon>("StarIcon", "m_MiniStar", true));
            Transform[] anchors = new Transform[3];
            for (int i = 0; i < 3; i++)
                anchors[i] = Obj("StarAnchor" + (i + 1), starRating.transform, true).transform;
            SceneFields.Set(starRating, "m_StarPositionAnchors", anchors);
            LevelInfoPanel levelPanel = Prefab<LevelInfoPanel>("LevelInfoPanel", "m_Prefab_StarRatingPanel", starRating);
            levelPanel.gameObject.AddComponent<UIFollowWorldObject>();
            // The level button is an image that takes taps and passes drags on to the map (UIDraggable); the level's
            // name is its label.
            GameObject levelSelect = levelPanel.GetLevelSelectButton().gameObject;
            levelSelect.AddComponent<RectTransform>();
            levelSelect.AddComponent<Image>();
            levelSelect.AddComponent<UIDraggable>();
            levelPanel.transform.Find("m_LocalizeLevelName").SetParent(levelSelect.transform, false);
            ZoneInfoPanel zonePanel = Prefab<ZoneInfoPanel>("ZoneInfoPanel", "m_FoldOutType", FoldOutType.ZoneInfo);
            zonePanel.gameObject.AddComponent<UIFollowWorldObject>();
            // The unlock button sits in the locked group, so it takes taps only while that group shows.
            zonePanel.transform.Find("m_ButtonUnlock").SetParent(zonePanel.transform.Find("m_UIGroupLocked"), false);
            EndlessModeInfoPanel endlessPanel = Prefab<EndlessModeInfoPanel>("EndlessModeInfoPanel");
            endlessPanel.gameObject.AddComponent<UIFollowWorldObject>();
            Add<PersistentListener>(endlessPanel.GetLevelSelectButton().gameObject, "m_Target", endlessPanel, "m_Method", "Button_DisplayLevelLauncher");

            // The panels follow their peaks on screen, so they sit outside the scrolled content, filling the canvas.
            UIGroup spawnedPopups = Make<UIGroup>("SpawnedUIPopups", canvas.transform, "m_ActiveOnStartup", true);
            spawnedPopups.GetComponent<RectTransform>().sizeDelta = new Vector2(1080f, 1920f);
            Make<LevelMenu>("LevelMenu", canvas.transform,
                "m_Prefab_LevelInfoPanel", levelPanel.transform,
                "m_Prefab_ZoneInfoPanel", zonePanel.transform,
                "m_Prefab_EndlessModeInfoPanel", endlessPanel.transform,
                "m_UIGroupSpawnedUIPopups", spawnedPopups);

            TextOnLocalize(Make<UILevelLauncher>("UILevelLauncher", canvas.transform), "m_TextLevelName", "m_LocalizeLevelName");
            // The popup's confirm button runs the selector the popup points to (its persistent listener).
            UIInfoPopup infoPopup = Make<UIInfoPopup>("UIInfoPopup", canvas.transform);
            ((Button)Field(infoPopup, "m_ButtonFakeSelectorButton")).onClick.AddListener(infoPopup.Button_ExecuteLinkedSelectorButton);
            TextOnLocalize(Make<UIDialogueBox>("UIDialogueBox", canvas.transform, "m_Prefab_AdButtonEarnExtraCoins", Prefab<AdButton>("AdButtonEarnExtraCoins")),
                "m_TextInfoHeading", "m_LocalizeInfoHeading");

            // Settings: a heading and the language button are localised texts.
            SettingsMenu settings = Make<SettingsMenu>("SettingsMenu", canvas.transform);
            LocalizedText("Text_Language", settings.transform, "Settings_Button_Language");
            LocalizedText("Text_SaveBattery", settings.transform, "Settings_Button_SaveBattery");
            LocalizedText("Text_RestorePurchases", settings.transform, "Settings_Button_RestorePurchases");
            Make<SoundOptions>("SoundOptions", canvas.transform);
            // Each shop entry's buy button calls the entry's Button_BuyConsumable (its persistent listener).
            foreach (UICurrencyShopEntry entry in Make<UICurrencyShop>("UICurrencyShop", canvas.transform).GetComponentsInChildren<UICurrencyShopEntry>(true))
            {
                TextOnLocalize(entry, "m_TextPercentageFree", "m_LocalizeConsumablePercentageFree");
                ((Button)Field(entry, "m_ButtonBuyConsumable")).onClick.AddListener(entry.Button_BuyConsumable);
            }
            Make<DebugMenu>("DebugMenu", canvas.transform);
        }

        /// <summary>The text a Localize fills is the Text on the Localize's own object: points textField at it (the
        /// blank made for the field goes).</summary>
        static void TextOnLocalize(Component owner, string textField, string localizeField)
        {
            Text blank = (Text)Field(owner, textField);
            SceneFields.Set(owner, textField, ((Localize)Field(owner, localizeField)).GetComponent<Text>());
            Object.DestroyImmediate(blank.gameObject);
        }

        static object Field(Component owner, string name)
        {
            return owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(owner);
        }

        static Text LocalizedText(string name, Transform parent, string term)
        {
            GameObject go = Obj(name, parent, true);
            Text text = go.AddComponent<Text>();
            go.AddComponent<Localize>().mTerm = term;
            return text;
        }
    }
}

/*
 * Most tests reset the host game, then place components through the scene helpers (Scenes.Make
 * takes field-name and value pairs, SceneFields.Set sets one field). They drive time with
 * EngineLoop and check the visible effect of each component: follower positions, localized texts
 * and culture, injury icons, a config lookup, an anchored position, a started sound event and a
 * displaced noise sample. The language test changes the process-wide culture, so it saves that
 * culture and puts it back when it ends.
 */
using System.Globalization;
using System.Linq;
using CoherentNoise.Generation.Displacement;
using CoherentNoise.Generation.Fractal;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Host;

// Issue 18: the first-commit components that no code calls and no host scene holds, placed as a scene would (the
// host's wiring helpers) or called as a caller would, as examples/Components does.
public class ComponentTests
{
    /// <summary>
    /// Answers only the StageNum parameter, with 7, so the localized stage string has a known
    /// number to check; any other name gets null.
    /// </summary>
    class StageParameter : RegisterGlobalParameters
    {
        public override string GetParameterValue(string ParamName) { return ParamName == "StageNum" ? "7" : null; }
    }

    /// <summary>
    /// Projects a dropdown's options to their texts in order, so they compare as a plain array.
    /// </summary>
    static string[] Options(Dropdown dropdown) { return dropdown.options.Select(o => o.text).ToArray(); }

    [Fact]
    public void FollowersCloseOnTheirTargetThenTeleportPastTheirDistance()
    {
        TestGame.Reset();
        GameObject target = Scenes.Obj("Target", null);
        target.transform.position = new Vector3(5f, 0f, 0f);
        ObjectFollower follower = Scenes.Make<ObjectFollower>("Follower3D", null, "m_ObjectToFollow", target, "m_SpeedToFollowAt", 10f);
        // Gravity is off on both bodies, so only the follow movement changes their positions.
        follower.gameObject.AddComponent<Rigidbody>().useGravity = false;
        ObjectFollower2D follower2D = Scenes.Make<ObjectFollower2D>("Follower2D", null, "m_ObjectToFollow", target, "m_SpeedToFollowAt", 4f);
        SceneFields.Set(follower2D.gameObject.AddComponent<Rigidbody2D>(), "m_GravityScale", 0f);

        // After a second both x values lie between 2 and 4.9: each has closed on the target at x =
        // 5 but not reached it.
        EngineLoop.Advance(1f);
        Assert.InRange(follower.transform.position.x, 2f, 4.9f);
        Assert.InRange(follower2D.transform.position.x, 2f, 4.9f);

        // Moving the target far away puts it past the followers' distance, so within one short
        // step both are placed exactly on it.
        target.transform.position = new Vector3(30f, 4f, 0f);
        EngineLoop.Advance(0.05f);
        Assert.Equal(target.transform.position, follower.transform.position);
        Assert.Equal(target.transform.position, follower2D.transform.position);
    }

    [Fact]
    public void I2ControlsSwitchTheLanguageAndRelocalizeDropdownsStringsAndCulture()
    {
        TestGame.Reset();
        // AutoChangeCultureInfo changes the current culture, so the test saves it here and
        // restores it in finally, even when an assertion fails.
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            SetLanguage setLanguage = Scenes.Make<SetLanguage>("SetLanguage", null, "_Language", "Klingon");
            Dropdown terms = Scenes.Make<Dropdown>("Terms", null);
            terms.gameObject.AddComponent<LocalizeDropdown>()._Terms.Add("Button_Continue");
            Scenes.Make<AutoChangeCultureInfo>("Culture", null);
            Scenes.Make<StageParameter>("GlobalParameters", null);
            // One frame lets the placed components start before the string is read.
            EngineLoop.Step();
            // The cast to string localizes the term and fills in the stage number from
            // StageParameter.
            LocalizedString stage = "EndlessMode_StageReached";
            Assert.Equal("Stage 7 reached!", (string)stage);

            // Applying the Klingon name leaves the current language as English.
            setLanguage.ApplyLanguage();
            Assert.Equal("English", LocalizationManager.CurrentLanguage);
            setLanguage._Language = "French";
            // Switching to French updates the term dropdown, the culture and the same
            // LocalizedString, without rebuilding any of them.
            setLanguage.ApplyLanguage();
            Assert.Equal(new[] { "Continuer" }, Options(terms));
            Assert.Equal("fr-FR", CultureInfo.CurrentCulture.Name);
            Assert.Equal("Étape 7 atteinte !", (string)stage);

            // A language dropdown added now lists both languages and selects the current one,
            // French, at index 1.
            Dropdown languages = Scenes.Make<Dropdown>("Languages", null);
            languages.gameObject.AddComponent<SetLanguageDropdown>();
            Assert.Equal(new[] { "English", "French" }, Options(languages));
            Assert.Equal(1, languages.value);
            // Setting value to 0 chooses English, which localizes the terms again and switches the
            // culture back.
            languages.value = 0;
            Assert.Equal(new[] { "Continue" }, Options(terms));
            Assert.Equal("en-US", CultureInfo.CurrentCulture.Name);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void WidgetConfigLookupDeviceOffsetAndButtonSoundDoTheirWork()
    {
        TestGame.Reset();
        // The 1125 by 2436 screen is set before the HUD element is built, so its
        // m_OffsetForIphoneX applies.
        Screen.SetResolution(1125, 2436, true);
        Image[] icons = Enumerable.Range(0, 4).Select(i => Scenes.Obj("Icon" + i, null).AddComponent<Image>()).ToArray();
        InjuryRatingWidget widget = null;
        UIAdjustPosForDevice hudElement = null;
        EngineLoop.Build(() =>
        {
            widget = Scenes.Make<InjuryRatingWidget>("Widget", null, "m_Image_InjuryIcons", icons);
            hudElement = Scenes.Make<UIAdjustPosForDevice>("HudElement", null, "m_OffsetForIphoneX", new Vector2(0f, -90f));
        });
        UIButtonHelper buttonHelper = Scenes.Make<UIButtonHelper>("Button", null, "m_FMODSoundForPressingButton", "event:/FX/UI/ButtonPress");

        // An id past the four icons disables all of them and logs the out-of-range message.
        widget.SetInjuryIcon(6);
        Assert.DoesNotContain(icons, i => i.enabled);
        Assert.True(TestGame.Logged("Injury icon id 4 is greater than or equal to the num of injury icons 4"));
        // A valid id enables only the icon at index 2 and turns the rest off.
        widget.SetInjuryIcon(2);
        Assert.Equal(new[] { false, false, true, false }, icons.Select(i => i.enabled));

        SimpleConfig[] configs = { new SimpleConfig { Name = "Easy" }, new SimpleConfig { Name = "Hard" } };
        // The lookup matches on Name and returns the same instance; a name with no match gives
        // null.
        Assert.Same(configs[1], SimpleConfig.GetConfigThatMatchesName(configs, "Hard"));
        Assert.Null(SimpleConfig.GetConfigThatMatchesName(configs, "Extreme"));

        Assert.Equal(new Vector2(0f, -90f), hudElement.GetComponent<RectTransform>().anchoredPosition);

        // The click goes through the Button's pointer handler; Single also requires exactly one
        // created event for that path.
        buttonHelper.GetComponent<Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        FMOD.Studio.PLAYBACK_STATE state;
        FMOD.Studio.EventInstance.Created.Single(e => e.path == "event:/FX/UI/ButtonPress").getPlaybackState(out state);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, state);
    }

    [Fact]
    public void PerturbSamplesItsSourceAtTheDisplacedPoint()
    {
        PinkNoise source = new PinkNoise(1);
        // The displacement is added to the sample point, so (1, 2, 3) plus (0.5, 0, -1) reads the
        // source at (1.5, 2, 2); the NotEqual check shows the offset changes the result.
        Perturb perturb = new Perturb(source, p => new Vector3(0.5f, 0f, -1f));
        Assert.Equal(source.GetValue(1.5f, 2f, 2f), perturb.GetValue(1f, 2f, 3f));
        Assert.NotEqual(source.GetValue(1f, 2f, 3f), perturb.GetValue(1f, 2f, 3f));
    }
}

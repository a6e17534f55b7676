// Example: the first-commit components that no code calls and no host scene holds, each placed on a GameObject as a
// scene would (or called as a caller would), run for a few frames of the engine stand-in; prints what each did.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CoherentNoise;
using CoherentNoise.Generation.Displacement;
using CoherentNoise.Generation.Fractal;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>A global parameter provider, as a game subclasses RegisterGlobalParameters.</summary>
    class StageParameter : RegisterGlobalParameters
    {
        public override string GetParameterValue(string ParamName) { return ParamName == "StageNum" ? "7" : null; }
    }

    static void Print(string line) { Console.WriteLine("== " + line); }

    public static void Main()
    {
        EngineLoop.Reset();
        // Set before any section runs, so every component built below that reads the persistent
        // data path gets a folder under the system temp directory.
        Application.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "components-example"));
        Followers();
        Widgets();
        Perturb();
        // Localization runs last because it changes the current culture, which the earlier
        // sections' printed numbers would otherwise pick up.
        Localization();
    }

    static void Followers()
    {
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(5f, 0f, 0f);
        ObjectFollower follower = null;
        ObjectFollower2D follower2D = null;
        // The lambda passed to Build assigns these locals, so they stay null until Build has run
        // it.
        EngineLoop.Build(() =>
        {
            follower = new GameObject("Follower3D", typeof(Rigidbody)).AddComponent<ObjectFollower>();
            // With gravity off, only the follower's own pull moves the body toward the target.
            follower.GetComponent<Rigidbody>().useGravity = false;
            follower.m_ObjectToFollow = target;
            SceneFields.Set(follower, "m_SpeedToFollowAt", 10f);
            follower2D = new GameObject("Follower2D", typeof(Rigidbody2D)).AddComponent<ObjectFollower2D>();
            // The 2D body gets a gravity scale of zero for the same reason.
            SceneFields.Set(follower2D.GetComponent<Rigidbody2D>(), "m_GravityScale", 0f);
            follower2D.m_ObjectToFollow = target;
            SceneFields.Set(follower2D, "m_SpeedToFollowAt", 4f);
        });
        // Four steps of 0.25 s cover one second in total; for example, i = 3 prints the time as
        // 0.75.
        for (int i = 1; i <= 4; i++)
        {
            EngineLoop.Advance(0.25f);
            Print("t=" + (i * 0.25f).ToString("F2", CultureInfo.InvariantCulture) + "s target " + target.transform.position + ": ObjectFollower " + follower.transform.position + ", ObjectFollower2D " + follower2D.transform.position);
        }
        // The target jumps, and a single short 0.05 s step then shows how far each follower reacts
        // at once.
        target.transform.position = new Vector3(30f, 4f, 0f);
        EngineLoop.Advance(0.05f);
        Print("target moved to " + target.transform.position + ": ObjectFollower " + follower.transform.position + ", ObjectFollower2D " + follower2D.transform.position);
    }

    static void Widgets()
    {
        InjuryRatingWidget widget = null;
        UIAdjustPosForDevice hudElement = null;
        UIButtonHelper buttonHelper = null;
        Image[] icons = null;
        // The resolution is set before the build, so the components built below start at this
        // screen size.
        Screen.SetResolution(1125, 2436, true);
        EngineLoop.Build(() =>
        {
            widget = new GameObject("InjuryRatingWidget").AddComponent<InjuryRatingWidget>();
            // These are four Image components named Icon0 to Icon3, and all of them are handed to
            // the widget.
            icons = Enumerable.Range(0, 4).Select(i => new GameObject("Icon" + i).AddComponent<Image>()).ToArray();
            SceneFields.Set(widget, "m_Image_InjuryIcons", icons);
            hudElement = new GameObject("HudElement").AddComponent<UIAdjustPosForDevice>();
            SceneFields.Set(hudElement, "m_OffsetForIphoneX", new Vector2(0f, -90f));
            buttonHelper = new GameObject("Button").AddComponent<UIButtonHelper>();
            SceneFields.Set(buttonHelper, "m_FMODSoundForPressingButton", "event:/FX/UI/ButtonPress");
        });
        // Six injuries is more than the four icons, while two is within range; each pass prints
        // the names of the enabled icons.
        foreach (int injuries in new[] { 6, 2 })
        {
            widget.SetInjuryIcon(injuries);
            Print("SetInjuryIcon(" + injuries + ") on 4 icons shows: [" + string.Join(", ", icons.Where(i => i.enabled).Select(i => i.name)) + "]");
        }

        SimpleConfig[] configs = { new SimpleConfig { Name = "Easy" }, new SimpleConfig { Name = "Hard" } };
        SimpleConfig found = SimpleConfig.GetConfigThatMatchesName(configs, "Hard");
        // "Extreme" matches none of the configs, so the printout below guards against a null
        // result.
        SimpleConfig missing = SimpleConfig.GetConfigThatMatchesName(configs, "Extreme");
        Print("GetConfigThatMatchesName: Hard -> " + found.Name + ", Extreme -> " + (missing == null ? "null" : missing.Name));

        RectTransform rt = hudElement.GetComponent<RectTransform>();
        Print("UIAdjustPosForDevice at " + Screen.width + "x" + Screen.height + ": offsetMin " + rt.offsetMin + ", offsetMax " + rt.offsetMax);

        // The click is simulated with a pointer event that has no event system.
        buttonHelper.GetComponent<Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        // The newest created event instance is taken to be the one that the click just made.
        FMOD.Studio.EventInstance sound = FMOD.Studio.EventInstance.Created.Last();
        FMOD.Studio.PLAYBACK_STATE state;
        sound.getPlaybackState(out state);
        Print("UIButtonHelper click: " + sound.path + " " + state);
    }

    static void Perturb()
    {
        Generator source = new PinkNoise(1);
        // The displacement is the same at every point, so sampling at (1, 2, 3) reads the source
        // at (1.5, 2, 2), and both are printed for comparison.
        Perturb perturb = new Perturb(source, p => new Vector3(0.5f, 0f, -1f));
        Print("Perturb at (1, 2, 3): " + F(perturb.GetValue(1f, 2f, 3f)) + " (source at (1.5, 2, 2): " + F(source.GetValue(1.5f, 2f, 2f)) + ", unperturbed at (1, 2, 3): " + F(source.GetValue(1f, 2f, 3f)) + ")");
    }

    /// <summary>
    /// Numbers use four decimals and the invariant culture, so their printed form does not follow
    /// the culture that the localization section switches.
    /// </summary>
    static string F(float value) { return value.ToString("F4", CultureInfo.InvariantCulture); }

    static void Localization()
    {
        SetLanguage setLanguage = null;
        Dropdown termsDropdown = null;
        EngineLoop.Build(() =>
        {
            setLanguage = new GameObject("SetLanguage").AddComponent<SetLanguage>();
            termsDropdown = new GameObject("LocalizeDropdown", typeof(Dropdown)).GetComponent<Dropdown>();
            // The dropdown's terms are added while it is being built.
            termsDropdown.gameObject.AddComponent<LocalizeDropdown>()._Terms.AddRange(new[] { "Button_Continue", "Settings_Button_Language" });
            new GameObject("AutoChangeCultureInfo").AddComponent<AutoChangeCultureInfo>();
            new GameObject("GlobalParameters").AddComponent<StageParameter>();
        });
        // One frame runs after the build, before anything is printed.
        EngineLoop.Step();
        // The string converts to a LocalizedString that holds this term.
        LocalizedString stage = "EndlessMode_StageReached";
        // The show action reads the language, culture, options and string again on each call, so
        // every printout reflects the latest switch.
        Action show = () => Print("language " + LocalizationManager.CurrentLanguage + ", culture " + CultureInfo.CurrentCulture.Name + ", LocalizeDropdown [" + string.Join(", ", termsDropdown.options.Select(o => o.text)) + "], LocalizedString \"" + stage + "\"");
        show();
        foreach (string language in new[] { "Klingon", "French" })
        {
            Print("SetLanguage " + language);
            // Each language name is set on the component and applied through ApplyLanguage, then
            // shown.
            setLanguage._Language = language;
            setLanguage.ApplyLanguage();
            show();
        }
        // This dropdown is built outside EngineLoop.Build, and its options are read right away.
        Dropdown languages = new GameObject("SetLanguageDropdown", typeof(Dropdown), typeof(SetLanguageDropdown)).GetComponent<Dropdown>();
        Print("SetLanguageDropdown options [" + string.Join(", ", languages.options.Select(o => o.text)) + "], selected " + languages.value + "; the player picks 0");
        // Setting the value stands in for the player picking the first option.
        languages.value = 0;
        show();
    }
}

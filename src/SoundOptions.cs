/*
 * Drives the sound and music toggle buttons. Each toggle flips a volume in the game manager
 * between 0 and 1, then swaps which image of an on/off pair is visible. Both pairs are synced from
 * the stored volumes at Start, so they match saved settings when first shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundOptions : UIGroup
{
    [SerializeField] private Image m_ImageSoundOn;
    [SerializeField] private Image m_ImageSoundOff;

    [SerializeField] private Image m_ImageMusicOn;
    [SerializeField] private Image m_ImageMusicOff;

    protected override void Awake()
    {
        base.Awake();

        Util.WarnIfObjectNull(() => m_ImageSoundOn);
        Util.WarnIfObjectNull(() => m_ImageSoundOff);
        Util.WarnIfObjectNull(() => m_ImageMusicOn);
        Util.WarnIfObjectNull(() => m_ImageMusicOff);
    }
    protected override void Start()
    {
        base.Start();

        UpdateSoundVisuals();
        UpdateMusicVisuals();
    }

    void UpdateSoundVisuals()
    {
        bool soundOn = true;
        // Only an exact zero counts as off; any other stored volume, such as 0.5, shows the on
        // image.
        if (P_GameManager.instance.m_VolumeSound == 0)
            soundOn = false;

        m_ImageSoundOn.enabled = soundOn;
        m_ImageSoundOff.enabled = !soundOn;
    }
    void UpdateMusicVisuals()
    {
        bool musicOn = true;
        if (P_GameManager.instance.m_VolumeMusic == 0)
            musicOn = false;

        m_ImageMusicOn.enabled = musicOn;
        m_ImageMusicOff.enabled = !musicOn;
    }

    public void ToggleSound()
    {
        // Turning back on always sets full volume 1.0, not any earlier level.
        if(P_GameManager.instance.m_VolumeSound == 0)
        {
            P_GameManager.instance.SetSoundVolume(1.0f);
        }
        else
        {
            P_GameManager.instance.SetSoundVolume(0.0f);
        }

        UpdateSoundVisuals();
    }
    /// <summary>
    /// Works the same way as ToggleSound, but on the music volume and music images.
    /// </summary>
    public void ToggleMusic()
    {
        if (P_GameManager.instance.m_VolumeMusic == 0)
        {
            P_GameManager.instance.SetMusicVolume(1.0f);
        }
        else
        {
            P_GameManager.instance.SetMusicVolume(0.0f);
        }

        UpdateMusicVisuals();
    }
}

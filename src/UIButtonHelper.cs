/*
 * Adds a click listener at Awake so the attached button plays its configured sound event;
 * PlaySound can also be called directly.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UIButtonHelper : MonoBehaviour
{
    Button m_Button;

    [SerializeField] private string m_FMODSoundForPressingButton;

    void Awake()
    {
        m_Button = GetComponent<Button>();
        m_Button.onClick.AddListener(() =>
        {
            PlaySound();
        });
    }

    public void PlaySound()
    {
        SoundManager.Instance.PlayEvent(m_FMODSoundForPressingButton, transform);
    }
}

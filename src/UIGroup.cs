/*
 * Shows and hides a block of UI through its CanvasGroup: instantly, with an alpha fade, or with a
 * scale animation along a curve. Optional 3D renderers are switched on and off along with it.
 * Every route goes through SetActiveStateValues, which keeps interactable, blocksRaycasts,
 * m_GroupActive and the linked renderers in step. One fade coroutine and one scale coroutine are
 * tracked, and a new transition stops the previous one of the same kind.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class UIGroup : MonoBehaviour
{
    /// <summary>
    /// Used only as the duration of the scale transition, before the time-scale adjustment.
    /// </summary>
    public float m_FadeTimeScaleTransition = 0.5f;

    private Renderer[] m_LinkedMeshRenderers;
    private CanvasGroup m_CanvasGroup;

    private IEnumerator m_FadeCoRoutine;
    private IEnumerator m_ScaleCoRoutine;

    /// <summary>
    /// Captured at the end of Awake. Every scale animation multiplies this value rather than the
    /// current scale, so an interrupted animation doesn't change the base size.
    /// </summary>
    private Vector3 m_OriginalScale;

    [SerializeField]
    private GameObject m_LinkedMeshesRootOPTIONAL;
    [SerializeField]
    private bool m_ActiveOnStartup;
    [SerializeField]
    private AnimationCurve m_TransitionAnim;
    [SerializeField]
    private bool m_BlocksRayCastsWhenActive = true;

    public bool m_GroupActive { get; private set; }

    protected virtual void Awake()
    {
        m_CanvasGroup = GetComponent<CanvasGroup>();

        if (m_LinkedMeshesRootOPTIONAL != null)
        {
            m_LinkedMeshRenderers = m_LinkedMeshesRootOPTIONAL.GetComponentsInChildren<Renderer>();
            SetActiveStateOfAnyLinkedMeshes(m_ActiveOnStartup);
        }

        if (m_ActiveOnStartup)
        {
            SetActiveState(true);
        }
        else
        {
            SetActiveState(false);
        }

        m_OriginalScale = transform.localScale;
    }

    protected virtual void Start()
    {
    }

    public virtual void SetActiveState(bool switchOn)
    {
        // Stopping the fade first keeps a running fade from overwriting the alpha set below on its
        // next frame. A running scale animation is left alone.
        if (m_FadeCoRoutine != null)
        {
            StopCoroutine(m_FadeCoRoutine);
        }

        if (switchOn)
        {
            m_CanvasGroup.alpha = 1;
        }
        else
        {
            m_CanvasGroup.alpha = 0;
        }

        SetActiveStateValues(switchOn);
    }

    /// <summary>
    /// Changes only raycast blocking; interactable and m_GroupActive keep their values.
    /// </summary>
    public void SetInteractiveState(bool makeActive)
    {
        if (makeActive)
        {
            m_CanvasGroup.blocksRaycasts = m_BlocksRayCastsWhenActive;
        }
        else
        {
            m_CanvasGroup.blocksRaycasts = false;
        }
    }

    public virtual void ToggleActiveState()
    {
        if (m_GroupActive)
        {
            SetActiveState(false);
        }
        else
        {
            SetActiveState(true);
        }
    }

    private void SetActiveStateValues(bool switchOn)
    {
        if (switchOn)
        {
            m_CanvasGroup.interactable = true;
            m_CanvasGroup.blocksRaycasts = m_BlocksRayCastsWhenActive;
            m_GroupActive = true;
        }
        else
        {
            m_CanvasGroup.interactable = false;
            m_CanvasGroup.blocksRaycasts = false;
            m_GroupActive = false;
        }

        SetActiveStateOfAnyLinkedMeshes(switchOn);
    }

    public void SetActiveStateWithDefaultFade(bool switchOn)
    {
        SetActiveStateWithFade(switchOn, 1f);
    }

    public virtual void SetActiveStateWithFade(bool switchOn, float fadeTime)
    {
        if (m_FadeCoRoutine != null)
        {
            StopCoroutine(m_FadeCoRoutine);
        }

        // Input state switches at the start, so a group fading out stops taking clicks straight
        // away, and one fading in takes them while still transparent.
        SetActiveStateValues(switchOn);

        if (switchOn)
        {
            // The fade always restarts from fully transparent or fully opaque, so a fade
            // interrupted halfway jumps before it runs again.
            m_CanvasGroup.alpha = 0;
            m_FadeCoRoutine = CR_FadeToAlphaValue(1, fadeTime);
            StartCoroutine(m_FadeCoRoutine);
        }
        else
        {
            m_CanvasGroup.alpha = 1;
            m_FadeCoRoutine = CR_FadeToAlphaValue(0, fadeTime);
            StartCoroutine(m_FadeCoRoutine);
        }
    }

    private IEnumerator CR_FadeToAlphaValue(float alphaVal, float fadeTime)
    {
        float initialAlphaVal = m_CanvasGroup.alpha;
        float fractionOfTime = 0f;
        float timeStarted = Time.time;
        float timeScale = P_GameManager.instance.GetTimeScale();
        // With fadeTime 1 and timeScale 2, the loop lasts 2 seconds of Time.time, and the fraction
        // at 1 second is (1 / 2) / 1 = 0.5. A timeScale of 0 makes the end time equal the start,
        // so the loop is skipped and alpha jumps to its target.
        float desiredEndTime = Time.time + (fadeTime * timeScale);

        while (Time.time < desiredEndTime)
        {
            fractionOfTime = ((Time.time - timeStarted) / timeScale) / fadeTime;
            m_CanvasGroup.alpha = Mathf.Lerp(initialAlphaVal, alphaVal, fractionOfTime);
            yield return new WaitForEndOfFrame();
        }

        // The loop can end with a fraction short of 1, so the target alpha is set exactly here.
        m_CanvasGroup.alpha = alphaVal;
    }

    public virtual void SetActiveStateWithScale(bool switchOn)
    {
        if (m_ScaleCoRoutine != null)
        {
            StopCoroutine(m_ScaleCoRoutine);
        }

        // Both directions run the same curve from m_OriginalScale. Hiding also drops alpha to 0
        // immediately through this call.
        SetActiveState(switchOn);

        if (switchOn)
        {
            m_ScaleCoRoutine = CR_ScaleWithCurve(m_FadeTimeScaleTransition, m_TransitionAnim);
            StartCoroutine(m_ScaleCoRoutine);
        }
        else
        {
            m_ScaleCoRoutine = CR_ScaleWithCurve(m_FadeTimeScaleTransition, m_TransitionAnim);
            StartCoroutine(m_ScaleCoRoutine);
        }
    }

    private IEnumerator CR_ScaleWithCurve(float fadeTime, AnimationCurve animCurve)
    {
        Vector3 initialLocalScale = m_OriginalScale;
        float fractionOfTime = 0f;
        float timeStarted = Time.time;
        float timeScale = P_GameManager.instance.GetTimeScale();
        float desiredEndTime = Time.time + (fadeTime * timeScale);

        while (Time.time < desiredEndTime)
        {
            fractionOfTime = ((Time.time - timeStarted) / timeScale) / fadeTime;
            float localScale = animCurve.Evaluate(fractionOfTime);
            transform.localScale = new Vector3(initialLocalScale.x * localScale, initialLocalScale.y * localScale,initialLocalScale.z * localScale);
            yield return new WaitForEndOfFrame();
        }

        // The loop can stop short of a fraction of 1, so the curve's final value is applied here.
        transform.localScale = initialLocalScale * animCurve.Evaluate(1f);
    }

    private void SetActiveStateOfAnyLinkedMeshes(bool switchOn)
    {
        if (m_LinkedMeshRenderers != null)
        {
            foreach (Renderer r in m_LinkedMeshRenderers)
            {
                r.enabled = switchOn;
            }
        }
    }
}

/*
 * Opening one fold-out closes any other fold-out that is open and reopens that one's origin group,
 * through a static OnOpen event shared by all fold-outs.
 */
using UnityEngine;

public class UIFoldOut : UIGroup
{
    [SerializeField]
    private FoldOutType m_FoldOutType;
    [SerializeField]
    private UIGroup m_OriginUIGroup;

    public delegate void UIFoldOutAction(FoldOutType openedFoldOutType);

    public static event UIFoldOutAction OnOpen;

    protected override void Start()
    {
        base.Start();
        OnOpen += HandleEventFoldOutOpened;
    }

    void OnDestroy()
    {
        OnOpen -= HandleEventFoldOutOpened;
    }

    public override void SetActiveState(bool switchOn)
    {
        if (switchOn)
        {
            // Sent before the base call, so a fold-out that is opening is not yet active when its
            // own handler runs. Fades through SetActiveStateWithFade bypass this event.
            SendEventOnOpened(m_FoldOutType);
        }

        base.SetActiveState(switchOn);
    }

    private void HandleEventFoldOutOpened(FoldOutType openedFoldOutType)
    {
        // The type passed in is not checked, so every active fold-out closes whatever type opened.
        if (m_GroupActive)
        {
            SetActiveState(false);

            if (m_OriginUIGroup != null)
            {
                m_OriginUIGroup.SetActiveState(true);
            }
        }
    }

    public void SendEventOnOpened(FoldOutType openedFoldOutType)
    {
        if (OnOpen != null)
        {
            OnOpen(openedFoldOutType);
        }
    }
}

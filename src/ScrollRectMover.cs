using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Linq.Expressions;

[RequireComponent(typeof(ScrollRect))]
//! Smoothly tracks a scroll rect to a certain location on the map and allows the user to manually drag the scroll rect around using clicking and dragging the viewport
public class ScrollRectMover : MonoBehaviour, IBeginDragHandler, IEndDragHandler {
	public delegate void ScrollRectMoverAction();

	/// <summary>
	/// These events are static, so they fire for every instance, and subscribers must unsubscribe
	/// as OnDestroy does here.
	/// </summary>
	static public event ScrollRectMoverAction OnFinishedMovingToLocation;
	public void SendEventFinishedMovingToLocation()
	{
		if(OnFinishedMovingToLocation != null)
		{
			OnFinishedMovingToLocation();
		}
	}

	static public event ScrollRectMoverAction OnStartedDraggingScrollRect;
	public void SendEventStartedDraggingScrollRect()
	{
		if(OnStartedDraggingScrollRect != null)
		{
			OnStartedDraggingScrollRect();
		}
	}

	static public event ScrollRectMoverAction OnFinishedDraggingScrollRect;
	public void SendEventFinishedDraggingScrollRect()
	{
		if(OnFinishedDraggingScrollRect != null)
		{
			OnFinishedDraggingScrollRect();
		}
	}

	private Vector2 m_MousePosLastFrame = new Vector2(); // Internal

	[SerializeField] private AnimationCurve m_MovementTransitionSpeed = null; // Defines how the scroll rect moves to new positions

	// Used so we can determine how much to move the mask by, given that we are focusing on the item in the middle
	[SerializeField] private RectTransform m_MaskTransform;

	// Cached
	private ScrollRect m_ScrollRect = null;
	private RectTransform m_ScrollTransform = null;
	private RectTransform m_Content = null; // the total area the scroll rect has be within (100x100 or whatever)
	private Image m_ViewPortImage = null;
	private Coroutine m_TransitionCoroutine = null; // the pan running now, stopped when a new one starts

	private void Awake()
	{
		m_ScrollRect = GetComponent<ScrollRect>();

		m_ScrollTransform = m_ScrollRect.transform as RectTransform;
		Util.WarnIfObjectNull(()=>m_ScrollTransform);
		m_Content = m_ScrollRect.content;
		Util.WarnIfObjectNull(()=>m_Content);

		// The viewport image is the surface drags are caught on, so its raycast flag gates manual
		// panning.
		m_ViewPortImage = m_ScrollRect.viewport.GetComponent<Image>();
		Util.WarnIfObjectNull(()=>m_ViewPortImage);


		// Start off with the raycast being blocked 
		SetInteractableState(false);
	}

	private void Start()
	{
		LevelMenu.OnSubMenuStateChange += HandleEventSubMenuStateChange;
		LevelMenu.OnMapUpdating += HandleEventMapUpdating;
		LevelMenu.OnLevelMenuFinishedUpdating += HandleEventReadyToMoveMap;
		// Either the level menu finishing or a popup closing re-enables dragging.
		UIInfoPopup.OnPopupClosed += HandleEventReadyToMoveMap;
		LevelMenu.OnUpdatingMapCustomPan += HandleEventMapUpdatingCustomPan;
	}

	private void OnDestroy()
	{
		// Unsubscribe from events
		LevelMenu.OnSubMenuStateChange -= HandleEventSubMenuStateChange;
		LevelMenu.OnMapUpdating -= HandleEventMapUpdating;
		LevelMenu.OnLevelMenuFinishedUpdating -= HandleEventReadyToMoveMap;
		UIInfoPopup.OnPopupClosed -= HandleEventReadyToMoveMap;
		LevelMenu.OnUpdatingMapCustomPan -= HandleEventMapUpdatingCustomPan;
	}

	private void SetInteractableState(bool active)
	{
		// With raycastTarget off, pointer drags on the viewport do not reach the scroll rect.
		m_ViewPortImage.raycastTarget = active;
	}

	private void HandleEventReadyToMoveMap()
	{
		SetInteractableState(true);
	}

	private void HandleEventSubMenuStateChange(bool activated)
	{
		if(activated)
		{
			SetInteractableState(false);
		}
		else
		{
			SetInteractableState(true);
		}
	}

	// Take a world position and transition the scroll rect to that point
	private void HandleEventMapUpdating(Vector3 worldPosition, float duration)
	{
		CenterOnItem(worldPosition, duration, m_MovementTransitionSpeed, m_MovementTransitionSpeed);
	}

	// Alterate version to accomodate for custom transition method
	private void HandleEventMapUpdatingCustomPan(Vector3 worldPosition, float duration, AnimationCurve movementTransitionModifierX, AnimationCurve movementTransitionModifierY)
	{
		CenterOnItem(worldPosition, duration, movementTransitionModifierX, movementTransitionModifierY);
	}

	// All hail old posts ( https://forum.unity3d.com/threads/scroll-to-a-certain-item-of-a-scrollrect.274054/ )
	// Move our map to center on a certain world position
	// Note: We also pass in certain animation curves, x and y, these define how the movement for the pan will occur in that dimension (linear or otherwise)
	//           (essentially passed to the coroutine which actually moves us
	private void CenterOnItem(Vector3 worldPosition, float duration, AnimationCurve movementTransitionModifierX, AnimationCurve movementTransitionModifierY)
	{
		// Both points are brought into the scroll rect's local space so the offset is in the same
		// units as the rect sizes.
		Vector3 target = GetWorldPointInWidget(m_ScrollTransform, worldPosition);

		// The mask's centre is the point the target should end up under.
		Vector3 setPoint = GetWorldPointInWidget(m_ScrollTransform, GetWidgetWorldPoint(m_MaskTransform));

		// Offset to the mask (center screen rather than destination)
		Vector3 offset = setPoint - target;

		// Force a z of 0, don't know why it would be anything other than that, probably some weird operation based off the 2.5 colliders
		offset.z = 0;

		// What we need to explain to the scroll rect is how much we are moving it as a fraction of its total size

		if(!m_ScrollRect.horizontal)
		{
			offset.x = 0;
		}
		// Each remaining offset is then divided by the scrollable range, content size minus
		// viewport size. For 3000 wide content in a 1000 wide view, a 500 offset moves
		// normalizedPosition by 0.25. A target right of centre gives a negative offset and so a
		// larger normalised x. Each enabled axis needs content larger than the viewport.
		if(!m_ScrollRect.vertical)
		{
			offset.y = 0;
		}

		// So we want to find the fraction of the total area we should have moved by = total movement length / total scroll rect size
		// No offset is no move, also on an axis with no room to scroll (0 / 0).
		Vector2 amountToMove = new Vector2(offset.x == 0 ? 0 : offset.x / (m_Content.rect.size.x - m_ScrollTransform.rect.size.x), offset.y == 0 ? 0 : offset.y / (m_Content.rect.size.y - m_ScrollTransform.rect.size.y));

		// Calculate the normalised value we should move it to
		Vector2 newNormalisedMapPosition = m_ScrollRect.normalizedPosition - amountToMove;

		// If the movement is restricted we need to clamp the values otherwise we will just bump and snap
		// back into our bounds (may cause some actions to not function when at the bounds)
		if(m_ScrollRect.movementType != ScrollRect.MovementType.Unrestricted)
		{
			newNormalisedMapPosition.x = Mathf.Clamp01(newNormalisedMapPosition.x);
			newNormalisedMapPosition.y = Mathf.Clamp01(newNormalisedMapPosition.y);
		}

		// Start coroutine that will transition to new position in a smooth way
		// Note: We also pass in certain animation curves, x and y, these define how the movement for the pan will occur in that dimension (linear or otherwise)
		// A pan still running is stopped first, so it neither fights this one nor reports its own finish.
		if(m_TransitionCoroutine != null)
		{
			StopCoroutine(m_TransitionCoroutine);
		}
		m_TransitionCoroutine = StartCoroutine(CR_TransitionToNewPosition(newNormalisedMapPosition, duration, movementTransitionModifierX, movementTransitionModifierY));
	}

	/// <summary>
	/// Each call starts a new run of this coroutine; CenterOnItem stops the one before.
	/// </summary>
	private IEnumerator CR_TransitionToNewPosition(Vector2 newNormalizedPosition, float duration, AnimationCurve movementTransitionModifierX, AnimationCurve movementTransitionModifierY)
	{
		// A zero duration snaps at once and still raises the finished event.
		if(duration == 0)
		{
			m_ScrollRect.normalizedPosition = newNormalizedPosition;
		}
		else
		{
			// Lerp to new position over time, using animation curve so we can easily adapt the style of motion
			float fractionOfTime = 0;
			float timeStarted = Time.time;
			float desiredEndTime = Time.time + duration;
			
			Vector2 originalPos = m_ScrollRect.normalizedPosition;
			Vector2 moveVector = (newNormalizedPosition - originalPos);

			while(Time.time < desiredEndTime)
			{
				// 0.3 s into a 1.2 s pan gives 0.25. The curve's value at that fraction is the
				// share of the move applied on each axis.
				fractionOfTime = (Time.time - timeStarted) / duration;
				
				// Evaluate returns a value from the animation curve, the transition modifer, between 0 and 1
				// given a time between 0 (start duration) and 1 (end duration)
				float smoothedPosX = originalPos.x + movementTransitionModifierX.Evaluate(fractionOfTime) * moveVector.x;
				float smoothedPosY = originalPos.y + movementTransitionModifierY.Evaluate(fractionOfTime) * moveVector.y;
				
				m_ScrollRect.normalizedPosition = new Vector2(smoothedPosX, smoothedPosY);
				
				yield return new WaitForEndOfFrame();
			}
			// The loop ends before the fraction reaches 1, so the target is set here.
			m_ScrollRect.normalizedPosition = newNormalizedPosition;
		}

		SendEventFinishedMovingToLocation();
	}

	/// <summary>
	/// Returns the world position of the rect's centre whatever its pivot. A pivot of (0,0) on a
	/// 200x100 rect adds (100,50) to localPosition.
	/// </summary>
	private Vector3 GetWidgetWorldPoint(RectTransform target)
	{
	    // Pivot position + item height
	    Vector3 pivotOffset = new Vector3(
	        (0.5f - target.pivot.x) * target.rect.size.x, 
	        (0.5f - target.pivot.y) * target.rect.size.y, 
	        0.0f
	    );
	    Vector3 localPosition = target.localPosition + pivotOffset;
	    // localPosition is in the parent's space, so the parent converts it to world space.
	    return target.parent.TransformPoint(localPosition);
	}

	private Vector3 GetWorldPointInWidget(RectTransform target, Vector3 worldPoint)
	{
	    return target.InverseTransformPoint(worldPoint);
	}

	// When a touch starts
	public void OnBeginDrag(PointerEventData eventData)
	{
		SendEventStartedDraggingScrollRect();
	}

	// When a touch ends
	public void OnEndDrag(PointerEventData eventData)
	{
		SendEventFinishedDraggingScrollRect();
	}
}

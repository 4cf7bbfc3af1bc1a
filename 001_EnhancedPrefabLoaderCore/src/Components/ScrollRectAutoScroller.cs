/*
 * Keeps a ScrollRect's content positioned for navigation. Each frame, right-stick input scrolls
 * the content directly. Without it, if the selected UI element sits inside the content, the
 * content shifts just enough to bring that element into view. Stick scrolling returns early so the
 * selection does not pull the view back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Components;

public class ScrollRectAutoScroller : MonoBehaviour
{
    public float ControllerScrollSpeed { get; set; } = 800f;
    private ScrollRect scrollRect = null!;
    private RectTransform viewportRect = null!;
    private RectTransform contentRect = null!;

    /// <summary>
    /// References are fetched in Start, so this needs a ScrollRect on the same object.
    /// </summary>
    void Start()
    {
        scrollRect = GetComponent<ScrollRect>();
        viewportRect = scrollRect.viewport;
        contentRect = scrollRect.content;
    }

    void Update()
    {
        if (HandleControllerInput())
        {
            return;
        }

        var eventSystem = UnityEngine.EventSystems.EventSystem.current;
        if (!eventSystem)
        {
            return;
        }

        var selectedObj = eventSystem.currentSelectedGameObject;
        if (!selectedObj)
        {
            return;
        }

        var selectedRect = selectedObj.GetComponent<RectTransform>();
        if (!selectedRect || !selectedRect.IsChildOf(contentRect))
        {
            return;
        }

        ScrollToRect(selectedRect);
    }

    private bool HandleControllerInput()
    {
        if (CGameManager.Instance.m_DisableController || !InputManager.Instance.m_IsControllerActive)
        {
            return false;
        }

        var gamepad = InputManager.Instance.m_CurrentGamepad;
        if (gamepad?.rightStick == null)
        {
            return false;
        }
            
        float rightStickY = gamepad.rightStick.y.ReadValue();

        // A 0.1 dead zone ignores small stick drift. Velocity is zeroed so ScrollRect inertia does
        // not fight the manual move.
        if (Mathf.Abs(rightStickY) > 0.1f)
        {
            scrollRect.velocity = Vector2.zero;
            float scrollAmount = rightStickY * ControllerScrollSpeed * Time.deltaTime;
            Vector2 pos = contentRect.anchoredPosition;
            // At 0.5 deflection, speed 800 and a 0.016 s frame, anchored y drops by 6.4.
            pos.y -= scrollAmount;

            float contentHeight = contentRect.rect.height;
            float viewportHeight = viewportRect.rect.height;
            // y stays between 0 and the overflow height, which is 0 when the content fits in the
            // viewport.
            float maxPos = Mathf.Max(0, contentHeight - viewportHeight);
            pos.y = Mathf.Clamp(pos.y, 0, maxPos);
            contentRect.anchoredPosition = pos;
            return true;
        }

        return false;
    }

    private void ScrollToRect(RectTransform target)
    {
        var viewportCorners = new Vector3[4];
        viewportRect.GetWorldCorners(viewportCorners);
        var selectedCorners = new Vector3[4];
        target.GetWorldCorners(selectedCorners);

        // World corners 0 and 1 are bottom-left and top-left. An item below the viewport raises
        // the content by the gap, and one above it lowers the content.
        if (selectedCorners[0].y < viewportCorners[0].y)
        {
            float moveDown = viewportCorners[0].y - selectedCorners[0].y;
            contentRect.anchoredPosition += new Vector2(0, moveDown);
        }
        else if (selectedCorners[1].y > viewportCorners[1].y)
        {
            float moveUp = selectedCorners[1].y - viewportCorners[1].y;
            contentRect.anchoredPosition -= new Vector2(0, moveUp);
        }
    }
}

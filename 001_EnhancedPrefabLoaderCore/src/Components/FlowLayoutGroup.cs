/*
 * Lays out UI children in left-to-right rows and wraps to a new row when the next item would pass
 * the content width. Create builds a vertical scroll view to hold it. Unity's layout pass calls
 * both CalculateLayoutInput methods, and each runs ArrangeChildren, so positions and sizes are
 * applied there and the SetLayout methods do nothing. ArrangeChildren then writes the summed row
 * height into the content's sizeDelta and layout input, which gives the ScrollRect its scroll
 * range. Children holds only items added through AddFromTemplate or AdoptExisting, while the
 * arrangement itself walks the base class's rectChildren.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Components;

public class FlowLayoutGroup : LayoutGroup
{
    public float SpacingX { get; set; } = 30f;
    /// <summary>
    /// Negative by default, so each row starts rowHeight - 45 below the previous one and
    /// consecutive rows overlap by 45 units.
    /// </summary>
    public float SpacingY { get; set; } = -45f;
    public float ChildWidth { get; set; } = 325f;
    public float ChildHeight { get; set; } = 184.5f;
    public bool CenterContent { get; set; } = true;
    public bool UseChildHeights { get; set; }
    public bool StretchChildWidth { get; set; }

    public List<Transform> Children { get; private set; } = new List<Transform>();

    /// <summary>
    /// Returns the outer scroll view, not the layout; the FlowLayoutGroup sits on its FlowContent
    /// child. The scroll view acts as its own viewport and is clipped by RectMask2D, and its fully
    /// transparent Image with raycastTarget on lets drags over empty space reach the ScrollRect.
    /// </summary>
    public static GameObject Create(Transform parent, bool isScrollable = true)
    {
        var scrollView = new GameObject("FlowLayoutGroup", typeof(RectTransform), typeof(ScrollRect),
                                        typeof(ScrollRectAutoScroller), typeof(Image), typeof(RectMask2D));

        var scrollRect = scrollView.GetComponent<RectTransform>();
        scrollRect.SetParent(parent, false);

        var image = scrollRect.GetComponent<Image>();
        image.color = new Color(0, 0, 0, 0);
        image.raycastTarget = true;

        var content    = new GameObject("FlowContent", typeof(RectTransform), typeof(FlowLayoutGroup));
        var contentRect = content.GetComponent<RectTransform>();
        contentRect.SetParent(scrollRect, false);
        // Top-stretched anchors with a zero sizeDelta make the content exactly as wide as the
        // viewport and zero high at first; the top pivot makes the height that ArrangeChildren
        // sets later grow downward.
        contentRect.anchorMin = new Vector2(0, 1);
        contentRect.anchorMax = new Vector2(1, 1);
        contentRect.pivot = new Vector2(0.5f, 1);
        contentRect.anchoredPosition = Vector2.zero;
        contentRect.sizeDelta = new Vector2(0, 0);

        var flowLayout = content.GetComponent<FlowLayoutGroup>();
        flowLayout.padding = new RectOffset(10, 10, 0, 0);

        var scroll = scrollView.GetComponent<ScrollRect>();
        scroll.content = contentRect;
        scroll.viewport = scrollRect;
        scroll.horizontal = false;
        // Horizontal scrolling is always off; isScrollable only toggles vertical scrolling, and
        // Clamped stops the content at its edges.
        scroll.vertical = isScrollable;
        scroll.movementType = ScrollRect.MovementType.Clamped;
        scroll.scrollSensitivity = 20f;
        scroll.inertia = true;
        scroll.decelerationRate = 0.135f;

        return scrollView;
    }

    /// <summary>
    /// Counts how many ChildWidth items fit across the padded width with SpacingX only between
    /// items, and never returns less than 1. Example: width 1020 with padding 10 and 10 gives 1000,
    /// and (1000 + 30) / (325 + 30) = 2.9 floors to 2.
    /// </summary>
    public int ItemsPerRow
    {
        get
        {
            float width = rectTransform.rect.width - padding.left - padding.right;
            return Mathf.Max(1, Mathf.FloorToInt((width + SpacingX) / (ChildWidth + SpacingX)));
        }
    }

    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();
        ArrangeChildren();
    }

    public override void CalculateLayoutInputVertical() { ArrangeChildren(); }

    /// <summary>
    /// Clones the template under this object, activates it and forces a ChildWidth by ChildHeight
    /// size with a top-left pivot; the final position comes from ArrangeChildren.
    /// </summary>
    public Transform AddFromTemplate(Transform template)
    {
        var instance = Instantiate(template, transform);

        instance.gameObject.SetActive(true);
        instance.name = template.name + "_CLONE";
        instance.localPosition = Vector3.zero;
        instance.localScale = Vector3.one;

        var rect = instance.GetComponent<RectTransform>();
        if (rect != null)
        {
            rect.sizeDelta = new Vector2(ChildWidth, ChildHeight);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(0f, 1);
        }

        Children.Add(instance.transform);
        return instance.transform;
    }

    /// <summary>
    /// Unlike AddFromTemplate, this keeps the child's current size and only resets its pivot.
    /// </summary>
    public void AdoptExisting(Transform child)
    {
        child.SetParent(transform, false);
        var rect = child.GetComponent<RectTransform>();
        if (rect != null)
        {
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(0f, 1);
        }

        Children.Add(child);
    }

    public void ClearChildren()
    {
        // Destroy takes effect at the end of the frame, so the destroyed children stay under
        // transform until then.
        Children.Clear();
        for (var i = transform.childCount - 1; i >= 0; i--) Destroy(transform.GetChild(i).gameObject);
    }

    public override void SetLayoutHorizontal() { }

    public override void SetLayoutVertical() { }

    private void ArrangeChildren()
    {
        var  totalWidth   = rectTransform.rect.width - padding.left - padding.right;
        // With StretchChildWidth set and a positive width, every item takes the full padded width,
        // so each row holds a single item.
        var  itemWidth    = StretchChildWidth && totalWidth > 0 ? totalWidth : ChildWidth;
        float currentY    = padding.top;
        var  rows         = new List<List<RectTransform>>();
        var  currentRow   = new List<RectTransform>();
        var  rowWidthSoFar = 0f;

        foreach (var child in rectChildren)
        {
            if (!child.gameObject.activeSelf) continue;
            // rowWidthSoFar includes a trailing SpacingX after each item, so an item fits if it
            // ends within totalWidth. Example: width 1000, items 325, spacing 30: the third item
            // checks 710 + 325 = 1035 and starts a new row. The first item of a row is always
            // placed, even when it is wider than the row.
            if (rowWidthSoFar + itemWidth > totalWidth && currentRow.Count > 0)
            {
                rows.Add(currentRow);
                currentRow = new List<RectTransform>();
                rowWidthSoFar = 0f;
            }

            currentRow.Add(child);
            rowWidthSoFar += itemWidth + SpacingX;
        }

        if (currentRow.Count > 0) rows.Add(currentRow);

        foreach (var row in rows)
        {
            var rowContentWidth = row.Count * itemWidth + (row.Count - 1) * SpacingX;
            float startX        = padding.left;
            // Centring uses each row's own width, so a short last row is centred as well. Example:
            // two items give 2 × 325 + 30 = 680, so startX = 10 + (1000 - 680) / 2 = 170.
            if (CenterContent) startX = padding.left + (totalWidth - rowContentWidth) / 2f;

            var currentX  = startX;
            var rowHeight = ChildHeight;

            foreach (var child in row)
            {
                SetChildAlongAxis(child, 0, currentX, itemWidth);
                // With UseChildHeights, an item can grow past ChildHeight to its preferred height
                // but never shrinks below it, and the tallest item sets the row height.
                var itemHeight = UseChildHeights
                    ? Mathf.Max(ChildHeight, LayoutUtility.GetPreferredSize(child, 1))
                    : ChildHeight;
                rowHeight = Mathf.Max(rowHeight, itemHeight);
                SetChildAlongAxis(child, 1, currentY, itemHeight);
                currentX += itemWidth + SpacingX;
            }

            currentY += rowHeight + SpacingY;
        }

        // Takes back the SpacingY added after the last row. Example with defaults and two rows:
        // currentY = 2 × (184.5 - 45) = 279, so the height is 279 + 45 + 0 = 324.
        var totalHeight = currentY - SpacingY + padding.bottom;
        var size        = rectTransform.sizeDelta;
        rectTransform.sizeDelta = new Vector2(size.x, totalHeight);
        // Publishes the height as both min and preferred size on the vertical axis, with no
        // flexible size, for any parent layout that reads this group.
        SetLayoutInputForAxis(totalHeight, totalHeight, -1f, 1);
    }
}

/*
 * Lays the active direct children of a scroll view's content end to end along one axis and resizes
 * the content to hold them plus padding. Start finds the ScrollRect, collects the children, lays
 * them out and sets the starting scroll position. Update refills the child list when the child
 * count changes, then runs resize every frame, which returns early when the size and positions
 * already match.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ScrollContentFitter : MonoBehaviour
{
	/// <summary>
	/// Layout order follows this list. When left empty it is filled with the direct children, and
	/// it is refilled from them whenever the child count changes.
	/// </summary>
	public List<RectTransform> children = new List<RectTransform>();
	public float spacing;
	public float padding;
	public float initialScrollPosition = 1.0f;
	public ScrollRect scrollRect;
	/// <summary>
	/// Any value other than VERTICAL is laid out horizontally.
	/// </summary>
	public ScrollContentFitterType fitType;
	public bool lockScrollIfFit = true;

	private RectTransform rectTransform;
	private RectTransform scrollRectTransform;
	/// <summary>
	/// Counts every direct child, including tagged and inactive ones, so Update can notice
	/// additions and removals.
	/// </summary>
	private int lastNumChildren;

	void Start()
	{
		rectTransform = GetComponent<RectTransform>();

		// When this is unassigned, the parent must hold a ScrollRect, because its RectTransform is
		// read right after.
		if (scrollRect == null)
		{
			//assume its the parent
			scrollRect = transform.parent.GetComponent<ScrollRect>();
		}

		scrollRectTransform = scrollRect.GetComponent<RectTransform>();


		populateChildren();
		resize();

		if (fitType == ScrollContentFitterType.VERTICAL)
		{
			scrollRect.verticalNormalizedPosition = initialScrollPosition;
		}
		else
		{
			scrollRect.horizontalNormalizedPosition = initialScrollPosition;
		}
	}

	void populateChildren()
	{
		if (children == null || children.Count == 0)
		{
			RectTransform[] allRectTransforms = GetComponentsInChildren<RectTransform>(true);

			foreach (RectTransform rt in allRectTransforms)
			{
				if (rt.tag == "IgnoreFitterAndLayout")
				{
					continue;
				}
				if (rt.parent == transform)
				{
					children.Add(rt);
				}
			}
		}

		lastNumChildren = transform.childCount;
	}

	void resize()
	{
		if (children == null)
		{
			return;
		}

		if (fitType == ScrollContentFitterType.VERTICAL)
		{
			int activeChildrenCount = 0;
			float cachedSumHeight = 0.0f;
			bool adjustPosition = false;

			for (int i = 0; i < children.Count; ++i)
			{
				RectTransform rect = children[i];

				if (!rect.gameObject.activeInHierarchy)
					continue;

				if (activeChildrenCount > 0)
					cachedSumHeight += spacing;

				cachedSumHeight += rect.sizeDelta.y;
				++activeChildrenCount;

				// Flags a re-layout when a child's centre is more than 0.1 away from where it
				// belongs: the top edge, minus padding, minus the running sum, plus half the
				// child's own height.
				if (Mathf.Abs(rectTransform.rect.height / 2.0f - padding - cachedSumHeight + rect.sizeDelta.y / 2.0f - rect.localPosition.y) > 0.1f)
				{
					adjustPosition = true;
				}
			}

			cachedSumHeight += padding * 2.0f;

			// Stops here when the size is within 1 unit and no child needs to move.
			if (Mathf.Abs(cachedSumHeight - rectTransform.rect.height) <= 1.0f && !adjustPosition)
			{
				return;
			}

			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cachedSumHeight);

			// Every re-layout that gets this far resets the normalized position: 0.5 when
			// scrolling is locked, otherwise 1, which is the top.
			if (lockScrollIfFit && scrollRectTransform.rect.height >= cachedSumHeight)
			{
				scrollRect.vertical = false;
				scrollRect.verticalNormalizedPosition = 0.5f;
			}
			else
			{
				scrollRect.vertical = true;
				scrollRect.verticalNormalizedPosition = 1.0f;
			}

			// Adjust elements placement.
			float placedSumHeight = padding;

			for (int i = 0; i < children.Count; ++i)
			{
				RectTransform rect = children[i];

				if (!rect.gameObject.activeInHierarchy)
					continue;

				// The counter keeps its value from the first loop, so spacing is added before
				// every active child, including the first, and the + spacing term below cancels
				// it. Example: padding 10, spacing 5 and heights 40 and 60 give a total of 125 and
				// centres at 32.5 and -22.5.
				if (activeChildrenCount > 0)
					placedSumHeight += spacing;

				placedSumHeight += rect.sizeDelta.y;
				++activeChildrenCount;
				rect.localPosition = new Vector3(rect.localPosition.x, cachedSumHeight / 2.0f - placedSumHeight + rect.sizeDelta.y / 2.0f + spacing);
			}
		}
		else
		{
			int activeChildrenCount = 0;
			float cachedSumWidth = 0.0f;
			bool adjustPosition = false;

			for (int i = 0; i < children.Count; ++i)
			{
				RectTransform rect = children[i];

				if (!rect.gameObject.activeInHierarchy)
					continue;

				if (activeChildrenCount > 0)
					cachedSumWidth += spacing;

				cachedSumWidth += rect.sizeDelta.x;
				++activeChildrenCount;

				if (Mathf.Abs(rectTransform.rect.width / 2.0f - padding - cachedSumWidth + rect.sizeDelta.x / 2.0f - rect.localPosition.x) > 0.1f)
				{
					adjustPosition = true;
				}
			}

			cachedSumWidth += padding * 2.0f;

			if (Mathf.Abs(cachedSumWidth - rectTransform.rect.width) <= 1.0f && !adjustPosition)
			{
				return;
			}

			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cachedSumWidth);

			if (lockScrollIfFit && scrollRectTransform.rect.width >= cachedSumWidth)
			{
				scrollRect.horizontal = false;
				scrollRect.horizontalNormalizedPosition = 0.5f;
			}
			else
			{
				scrollRect.horizontal = true;
				scrollRect.horizontalNormalizedPosition = 1.0f;
			}

			// Adjust elements placement.
			float placedSumWidth = padding;

			for (int i = 0; i < children.Count; ++i)
			{
				RectTransform rect = children[i];

				if (!rect.gameObject.activeInHierarchy)
					continue;

				if (activeChildrenCount > 0)
					placedSumWidth += spacing;

				placedSumWidth += rect.sizeDelta.x;
				++activeChildrenCount;
				// The first child lands at the right end and later children go leftward. Each
				// centre is half the width, minus padding, minus the width placed so far, plus
				// half the child's own width.
				rect.localPosition = new Vector3(cachedSumWidth / 2.0f - placedSumWidth + rect.sizeDelta.x / 2.0f + spacing, rect.localPosition.y);
			}
		}
	}

	void Update()
	{
		if (lastNumChildren != transform.childCount)
		{
			children.Clear();
			populateChildren();
		}

		resize();
	}
}

/*
 * Keeps this RectTransform's scaled size a fixed offset away from a reference rect's size on the
 * chosen axes. It can also report the outer edges of its children together with its own bounds.
 * OnEnable rebuilds the child list and measures the offsets; Update measures any offset still
 * missing, then resizes every frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class RelativeSizeFitter : MonoBehaviour 
{
	public RectTransform referenceRect;
	public bool resizeVertical;
	public bool resizeHorizontal;
	public ElementSpacing maxEdges;

	private RectTransform rectTranform;
	private List<RectTransform> childrenRectTransforms = new List<RectTransform>();
	/// <summary>
	/// -99999 marks an offset that has not been measured yet. It stays until the reference has a
	/// positive size on that axis.
	/// </summary>
	private float originalHeightDiff = -99999;
	private float originalWidthDiff = -99999;

	// Use this for initialization
	void OnEnable () 
	{
		rectTranform = GetComponent<RectTransform>();
		childrenRectTransforms.Clear();

		foreach (Transform t in transform)
		{
			childrenRectTransforms.Add(t.gameObject.GetComponent<RectTransform>());
		}

		originalHeightDiff = -99999;
		originalWidthDiff = -99999;

		if (referenceRect == null || rectTranform == null)
			return;

		if (originalHeightDiff == -99999)
		{
			if (referenceRect.rect.height > 0)
			{
				originalHeightDiff = rectTranform.rect.height * rectTranform.localScale.y - referenceRect.rect.height;
			}
		}

		if (originalWidthDiff == -99999)
		{
			if (referenceRect.rect.width > 0)
			{
				originalWidthDiff = rectTranform.rect.width * rectTranform.localScale.x - referenceRect.rect.width;
			}
		}
	}

	void Update ()
	{
		if (referenceRect == null || rectTranform == null)
			return;

		// Covers the case where the reference had no positive size during OnEnable.
		if (originalHeightDiff == -99999)
		{
			if (referenceRect.rect.height > 0)
			{
				originalHeightDiff = rectTranform.rect.height * rectTranform.localScale.y - referenceRect.rect.height;
			}
		}

		if (originalWidthDiff == -99999)
		{
			if (referenceRect.rect.width > 0)
			{
				originalWidthDiff = rectTranform.rect.width * rectTranform.localScale.x - referenceRect.rect.width;
			}
		}


		if (resizeVertical)
		{
			if (referenceRect.rect.height > 0)
			{
				// Dividing by the scale keeps the scaled size at the reference size plus the
				// offset. Example: a reference of 100 and an own height of 60 at scale 2 give an
				// offset of 20; if the reference grows to 200, the height becomes 110, which is
				// 220 once scaled.
				rectTranform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, (referenceRect.rect.height + originalHeightDiff) / rectTranform.localScale.y);
			}
		}

		if (resizeHorizontal)
		{
			if (referenceRect.rect.width > 0)
			{
				rectTranform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, (referenceRect.rect.width + originalWidthDiff) / rectTranform.localScale.x);
			}
		}
	}

	public ElementSpacing getEdges()
	{
		float height = rectTranform.rect.height;
		float width = rectTranform.rect.width;

		ElementSpacing ret = new ElementSpacing();

		// Treats each child's localPosition as its centre and uses its scaled size. This object's
		// own half extents are merged inside the loop, so with no children the result is a plain
		// new ElementSpacing.
		foreach (RectTransform rt in childrenRectTransforms)
		{
			float objHeight = rt.rect.height * rt.localScale.y;
			float objWidth = rt.rect.width * rt.localScale.x;
			float objMidY = rt.localPosition.y;
			float objMidX = rt.localPosition.x;


			if (objMidY + objHeight / 2 > ret.up)
				ret.up = objMidY + objHeight / 2;

			if (objMidY - objHeight / 2 < ret.down)
				ret.down = objMidY - objHeight / 2;

			if (objMidX + objWidth / 2 > ret.right)
				ret.right = objMidX + objWidth / 2;

			if (objMidX - objWidth / 2 < ret.left)
				ret.left = objMidX - objWidth / 2;


			if (height / 2 > ret.up)
				ret.up = height / 2;

			if (-height / 2 < ret.down)
				ret.down = -height / 2;

			if (width / 2 > ret.right)
				ret.right = width / 2;

			if (-width / 2 < ret.left)
				ret.left = -width / 2;
		}

		return ret;
	}
}

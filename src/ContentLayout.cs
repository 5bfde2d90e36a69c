using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every frame, scales this rect so that its active direct children fit in a vertical, horizontal
/// or grid layout.
/// </summary>
public class ContentLayout : MonoBehaviour
{
    public ContentLayoutType layoutType;
    public float spacing;
    public float padding;
    private RectTransform rectTransform;
    private float currentWidth;
    private float currentHeight;
    private int total = 0;
    public List<RectTransform> children = new List<RectTransform>();
    private int lastNumChildren = 0;

    //Assigns varaiables and populates children list
    private void Start()
    {
        rectTransform = GetComponent<RectTransform>(); //Get parent object
        populateChildren();
        resize();
    }

    //Fills children list with RectTransforms
    private void populateChildren()
    {
        // The list is filled only when it is empty. Update clears it whenever the direct child
        // count changes.
        if (children.Count == 0)
        {
            RectTransform[] ch = GetComponentsInChildren<RectTransform>(true); //Get all RectTransforms

            foreach (RectTransform r in ch)
            {
                // Skips tagged objects and keeps only direct children; deeper descendants are
                // ignored.
                if (r.tag == "IgnoreFitterAndLayout") continue;
                if (r.parent == transform) children.Add(r); //Add children
            }
        }
        // Counts all direct children, ignored ones included, so it matches the comparison in
        // Update.
        lastNumChildren = transform.childCount;
    }

    //Resizes children so that they make up the specified layout
    private void resize()
    {
       if (children == null) return;
           
        //Keep track of how many active children
        int t = 0;

        //Height of tallest child
        float maxHeight = 0;

        //Width of widest child
        float maxWidth = 0;

        //Height of all children
        float totalHeight = 0;

        //Width of all children
        float totalWidth = 0;

        //Calculate total height, width, maximum height, maximum width of all children
        for (int i = 0; i < children.Count; i++)
        {
            RectTransform rt = children[i];
            // Inactive children add no size and receive no position.
            if (!rt.gameObject.activeInHierarchy) continue;

            if (rt.sizeDelta.x > maxWidth) maxWidth = rt.sizeDelta.x;
            if (rt.sizeDelta.y > maxHeight) maxHeight = rt.sizeDelta.y;
           
            // Spacing goes only between children. Three children 100 tall with spacing 10 and
            // padding 5 give 300 + 20 + 10 = 330.
            if (t > 0)
            {
                totalWidth += spacing;
                totalHeight += spacing;
            }
            totalWidth += rt.sizeDelta.x;
            totalHeight += rt.sizeDelta.y;
            t++;
        }

        //Add full padding at the beginning and at the end
        totalWidth += padding * 2f;
        totalHeight += padding * 2f;
        //Calculate new scale and new localPosition

        //Vertical layout
        if (layoutType == ContentLayoutType.Vertical)
        {
            //Calculate new vertical scale
            float scale = rectTransform.rect.height / totalHeight;

            //Check if horizontal scale needs to be smaller
            if ((scale * maxWidth) > rectTransform.rect.width) scale = rectTransform.rect.width / maxWidth;

            //If total height is 0 or if scale hasn't changed, and total height hasn't changed, skip resizing
            if (totalHeight == 0 || scale == rectTransform.localScale.y)
            {
                if (totalHeight == currentHeight) return;
            }

            //Set parent scale
            rectTransform.localScale = new Vector3(scale, scale, rectTransform.localScale.z);

            // Stacks children from the top down, each centred below the previous one. In the 330
            // example the children sit at y = 110, 0 and -110.
            float t2 = padding;
            for(int i = 0; i < children.Count; i++)
            {
                RectTransform rt = children[i];
                if (!rt.gameObject.activeInHierarchy) continue;
                t2 += spacing;
                t2 += rt.sizeDelta.y;
                rt.localPosition = new Vector3(rt.localPosition.x, (totalHeight/2f) - t2 + (rt.sizeDelta.y/2f) + spacing);
            }
        }

        //Horizontal layout
        else if (layoutType == ContentLayoutType.Horizontal)
        {
            //Calculate new horizontal scale
            float scale = rectTransform.rect.width / totalWidth;

            //Check if vertical scale needs to be smaller
            if ((scale * maxHeight) > rectTransform.rect.height) scale = rectTransform.rect.height / maxHeight;

            //If total width is 0 or if scale hasn't changed, and total width hasn't changed, skip resizing
            if (totalWidth == 0 || scale == rectTransform.localScale.x)
            {
                if (totalWidth == currentWidth) return;
            }

            //Set parent scale
            rectTransform.localScale = new Vector3(scale, scale, rectTransform.localScale.z);

            //Remember the total width
            currentWidth = totalWidth;

            float t2 = padding;
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform rt = children[i];
                if (!rt.gameObject.activeInHierarchy) continue;
                t2 += spacing;
                t2 += rt.sizeDelta.x;
                // The first child sits at the right, so children run from right to left.
                rt.localPosition = new Vector3(totalWidth / 2f - t2 + (rt.sizeDelta.x / 2f) + spacing, rt.localPosition.y);
            }
        }

        //Grid layout
        else if (layoutType == ContentLayoutType.Grid)
        {
            //Figure out maximum scales
            float itemXYAspect = maxWidth / maxHeight;
            float parentXYAspect = rectTransform.rect.width / rectTransform.rect.height;

            int bestChildrenOnWhatever = 1;
            float closestXYAspect = 999f;
            
            for(int i = 1; i <= t; i++)
            {
                //Get XY of block
                float xyAspect = Mathf.Ceil(t / (float)i) * itemXYAspect / i;

                //Is it better?
                if(Mathf.Abs(xyAspect - parentXYAspect) < Mathf.Abs(closestXYAspect - parentXYAspect))
                {
                    closestXYAspect = xyAspect;
                    bestChildrenOnWhatever = i;
                }
            }

            //Figure out ideal width and height of parent, since we're grid, we're gonna have more items on one of them axis, let's calculate how many
            int childrenOnLongestAxis = Mathf.CeilToInt((float)t / (float)bestChildrenOnWhatever);

            //Calculate new parent width
            totalWidth = maxWidth * childrenOnLongestAxis + spacing * (childrenOnLongestAxis - 1) + padding;

            //Calculate new parent height
            totalHeight = maxHeight * bestChildrenOnWhatever + spacing * (bestChildrenOnWhatever - 1) + padding;

            float scale = rectTransform.rect.width / totalWidth;

            if((scale * totalHeight) > rectTransform.rect.height) scale = rectTransform.rect.height / totalHeight;
            // The early return is considered only when the number of active children is unchanged.
            if (total == t)
            {
                if (totalWidth == 0 || totalHeight == 0 || scale == rectTransform.localScale.x)
                {
                    if (totalWidth == currentWidth && totalHeight == currentHeight) return;
                }
            }
            //Set parent scale
            rectTransform.localScale = new Vector3(scale, scale, rectTransform.localScale.z);
            
            currentWidth = totalWidth;
            currentHeight = totalHeight;
            total = t;

            float t2 = padding / 2f;
            float t3 = (padding / 2f) + spacing;
            int counter = 0;
            int numDone = 0;
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform rt = children[i];
                if (!rt.gameObject.activeInHierarchy) continue;
                numDone++;
                t2 += spacing;
                t2 += maxWidth;
                // Cells are sized by the largest child. They fill from right to left, with rows
                // from top to bottom.
                rt.localPosition = new Vector3(totalWidth / 2f - t2 + (maxWidth/2f) + spacing, totalHeight/2f - t3 - (maxHeight/2f) + spacing);
                counter++;
                if(counter >= childrenOnLongestAxis)
                {
                    counter = 0;
                    t2 = padding / 2f;
                    t3 += spacing;
                    t3 += maxHeight;
                    //If we're on last row, move children to center
                    if(t - numDone < childrenOnLongestAxis)
                    {
                        t2 += ((maxWidth + spacing) * (childrenOnLongestAxis - (t - numDone))) / 2f;
                    }
                }
            }
        }
    }

	void Update ()
    {
        // Only a change in the child count rebuilds the list. Activation changes are picked up by
        // resize, which checks activeInHierarchy every frame.
        if(transform.childCount != lastNumChildren)
        {
            children.Clear();
            populateChildren();
        }
        //Resize children every frame, e.g. when screen resolution changes
        resize();
    }
}

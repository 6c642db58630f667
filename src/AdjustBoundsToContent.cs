/*
 * Resizes this object's UIWidget to enclose every content widget active in the hierarchy, once at
 * Start and again on each Refresh call.
 */
using UnityEngine;

public class AdjustBoundsToContent : MonoBehaviour
{
	public UIWidget[] content;
    private UIWidget widget;

    void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
    	widget = GetComponent<UIWidget>();

    	// The inverted infinities let the first active widget set both corners.
    	Vector2 min = Vector2.one * float.PositiveInfinity;
    	Vector2 max = Vector2.one * float.NegativeInfinity;

        foreach(var c in content){
        	if(c.gameObject.activeInHierarchy)
        	{
	        	// Sides come relative to this transform; adding its position puts every widget in
	        	// one shared space.
	        	var sides = c.GetSides(transform);
	        	for (int i = 0; i < sides.Length; i++) {
	        		sides[i] += transform.position;
	        	}

	        	//sides are clockwise, starting from left
	        	if(sides[0].x < min.x)
	        		min.x = sides[0].x; //left
	        	if(sides[3].y < min.y)
	        		min.y = sides[3].y; //bottom

	        	if(sides[2].x > max.x)
	        		max.x = sides[2].x;//right
	        	if(sides[1].y > max.y)
	        		max.y = sides[1].y;//top
        	}
        }

        // Both sizes are floored to whole units.
        widget.SetDimensions(Mathf.FloorToInt(max.x - min.x), Mathf.FloorToInt(max.y - min.y));
    }

}

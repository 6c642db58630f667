using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A grid whose cells take the size of their widgets: children are laid out one after another
/// along the grid's arrangement, each taking its own width (or height) plus the spacing, in the
/// grid's sort order. Store buttons of different sizes sit side by side this way. UIGrid calls
/// Reposition on start and after repositionNow is set.
/// </summary>
public class UIGridVariableSize : UIGrid
{
	public float spacing = 0f;

	public override void Reposition()
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf)
			{
				children.Add(child);
			}
		}

		switch (sorting)
		{
			case UIGrid.Sorting.Alphabetic:
				children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
				break;
			case UIGrid.Sorting.Horizontal:
				children.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
				break;
			case UIGrid.Sorting.Vertical:
				children.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
				break;
		}

		bool horizontal = arrangement == UIGrid.Arrangement.Horizontal;
		float offset = 0f;
		for (int i = 0; i < children.Count; i++)
		{
			Transform child = children[i];
			Vector2 size = CellSize(child);
			float half = (horizontal ? size.x : size.y) * 0.5f;
			// Each child is centred in its own cell; e.g. widths 100 and 300 put the centres at 50
			// and 300 (with no spacing).
			offset += half;
			Vector3 position = child.localPosition;
			child.localPosition = horizontal
				? new Vector3(offset, position.y, position.z)
				: new Vector3(position.x, -offset, position.z);
			offset += half + spacing;
		}
	}

	/// <summary>
	/// The child's widget size, or the grid's cell size for a child without a widget.
	/// </summary>
	private Vector2 CellSize(Transform child)
	{
		UIWidget widget = child.GetComponent<UIWidget>();
		if (widget != null)
		{
			return new Vector2(widget.width, widget.height);
		}
		return new Vector2(cellWidth, cellHeight);
	}
}

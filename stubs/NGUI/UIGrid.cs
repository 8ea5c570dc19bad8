/* Small working replacement of NGUI: UIGrid and UITable, which lay their active children out when
 * Reposition runs or, at the next Update, when repositionNow is set. A grid puts each child in a
 * cell of cellWidth by cellHeight, maxPerLine to a line (0: one line); a table puts its children
 * in rows of `columns` (0: one row), each as large as the widgets under it (a widget's size is its
 * local scale), with `padding` around each. Children go right and down from the first one. */
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour {
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f, cellHeight = 200f;
	public bool hideInactive = true;
	public bool repositionNow = false;

	void Update() {
		if (repositionNow) {
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>The children in their order, leaving out the inactive ones when hideInactive is set.</summary>
	public List<Transform> GetChildList() {
		return UITable.Children(transform, hideInactive);
	}

	public void Reposition() {
		int x = 0, y = 0;
		foreach (Transform t in GetChildList()) {
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ?
				new Vector3(cellWidth * x, -cellHeight * y, z) :
				new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0) {
				x = 0;
				++y;
			}
		}
	}
}

public class UITable : MonoBehaviour {
	public int columns = 0;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;
	public bool repositionNow = false;

	void Update() {
		if (repositionNow) {
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition() {
		float x = 0f, y = 0f, rowHeight = 0f;
		int col = 0;
		foreach (Transform t in Children(transform, hideInactive)) {
			Bounds b = WidgetBounds(t);
			t.localPosition = new Vector3(x + padding.x - b.min.x, y - padding.y - b.max.y, t.localPosition.z);
			x += b.size.x + padding.x * 2f;
			rowHeight = Mathf.Max(rowHeight, b.size.y + padding.y * 2f);
			if (columns > 0 && ++col >= columns) {
				col = 0;
				x = 0f;
				y -= rowHeight;
				rowHeight = 0f;
			}
		}
	}

	internal static List<Transform> Children(Transform parent, bool activeOnly) {
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++) {
			Transform t = parent.GetChild(i);
			if (!activeOnly || t.gameObject.activeSelf)
				list.Add(t);
		}
		return list;
	}

	/// <summary>Bounds, in root's own space, of the widgets under root (rotation left aside).</summary>
	static Bounds WidgetBounds(Transform root) {
		bool any = false;
		Bounds all = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>()) {
			Vector3 center = Vector3.zero, size = Vector3.one;
			if (w.transform != root) {
				center = w.transform.localPosition;
				size = w.transform.localScale;
				for (Transform p = w.transform.parent; p != root && p != null; p = p.parent) {
					center = p.localPosition + Vector3.Scale(p.localScale, center);
					size = Vector3.Scale(p.localScale, size);
				}
			}
			Bounds b = new Bounds(center, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
			if (any)
				all.Encapsulate(b);
			else
				all = b;
			any = true;
		}
		return all;
	}
}

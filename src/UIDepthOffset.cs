/*
 * Renumbers the draw depth of every active NGUI widget below its object so the widgets form a
 * consecutive run from a start value, which is either this Offset or, in relative mode, this
 * Offset plus those of relative ancestor offsets. RecalculateWidgets runs on enable and whenever
 * Offset or isRelativeOffset changes; it renumbers all child widgets, lets each nested offset
 * renumber its own subtree, caches the start as GlobalOffset and marks cached spans stale up the
 * parent chain. DepthSize lazily measures how many depth values the children occupy.
 */
using UnityEngine;

/// <summary>
/// Attaching this script to an object will add given depth offset to all of its children. This is useful for increasing absolute positioning.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Depth Offset")]
public class UIDepthOffset : MonoBehaviour
{
	#region Inspector Values

	[HideInInspector][SerializeField] private bool mIsRelativeOffset = false;
	[HideInInspector][SerializeField] private int mOffset;
	/// <summary>
	/// Start depth from the last RecalculateWidgets, read through GlobalOffset.
	/// </summary>
	[HideInInspector][SerializeField] private int mCachedGlobalOffset = 0;
	/// <summary>
	/// Set by DepthSize when a nested non-relative offset holds widgets.
	/// </summary>
	[HideInInspector] public bool warnAbsolutePositioningInRelative;

	#endregion

	#region Public Properties

	public bool isRelativeOffset
	{
		get
		{
			return mIsRelativeOffset;
		}
		set
		{
			if (mIsRelativeOffset != value)
			{
				mIsRelativeOffset = value;
				RecalculateWidgets();
			}
		}
	}
	
	public int Offset
	{
		get
		{
			return mOffset;
		}
		set
		{
			if (mOffset != value)
			{
				mOffset = value;
				RecalculateWidgets();
			}
		}
	}

	/// <summary>
	/// This is the depth offset that is actually used.
	/// </summary>

	public int GlobalOffset
	{
		get
		{
			return mCachedGlobalOffset;
		}
	}

	#endregion
	#region Special case

	/// <summary>
	/// assume this var is showing us view in depth layout tool.
	/// this will help us to unsettle the depth from its container while its in developer time, and see them on depthtool as they will be after stack.
	/// </summary>
	public bool showInDepthTool = true;
	
	#endregion

	#region Private Properties

	/// <summary>
	/// -1 means the span must be recomputed on the next DepthSize read.
	/// </summary>
	[HideInInspector][SerializeField] private int mCachedDepthSize = -1;
	
	public int DepthSize
	{
		get
		{
			if (mCachedDepthSize == -1)
			{
				warnAbsolutePositioningInRelative = false;
				UIWidget[] allWidgets = gameObject.GetComponentsInChildren<UIWidget> (false);
				UIDepthOffset[] depthOffsets = gameObject.GetComponentsInChildren<UIDepthOffset> (false);

				BetterList<UIWidget> allsortedWidgets = new BetterList<UIWidget>();

				for (int i = 0; i < allWidgets.Length; i++)
				{
					allsortedWidgets.Add(allWidgets[i]);
				}
				
				// Widgets under nested non-relative offsets are left out of the span, because
				// those are numbered from their own offset.
				for (int i = 0; i < depthOffsets.Length; i++)
				{
					/// Skip the case when the depthoffset to be calculated is "this"
					if (depthOffsets[i] == this) continue;

					UIWidget[] containedWidgets = depthOffsets [i].gameObject.GetComponentsInChildren<UIWidget> (false);
					for (int j = 0; j < containedWidgets.Length; j++)
					{
						if (!depthOffsets [i].isRelativeOffset)
						{
							warnAbsolutePositioningInRelative = true;
							if(allsortedWidgets.Contains(containedWidgets [j]))
							{
								allsortedWidgets.Remove(containedWidgets [j]);
							}
						}
					}
				}

				allsortedWidgets.Sort (delegate(UIWidget w1, UIWidget w2) { return w1.depth.CompareTo (w2.depth); });


				if (allsortedWidgets.size >= 1)
				{
					// The span counts both ends: depths 5, 5 and 8 give |5 - 8| + 1 = 4, and no
					// widgets give 0.
					mCachedDepthSize = Mathf.Abs (allsortedWidgets[0].depth - allsortedWidgets[allsortedWidgets.size - 1].depth) + 1;
				}
				else
				{
					mCachedDepthSize = 0;
				}
			}
			return mCachedDepthSize;
		}
	}

	#endregion

	#region Lifecycle

	void OnEnable ()
	{
		RecalculateWidgets();
	}

	void OnDisable ()
	{
		ClearCachedDepthSize();
	}

	#endregion

	#region Public Methods

	private int CalculateRelativeOffset ()
	{
		// A non-relative offset, one with no parent or one with no ancestor offset starts at its
		// own Offset; otherwise the ancestor's value is added, recursing while ancestors are
		// relative, so a relative child with 5 under a parent with 10 starts at 15.
		if (!isRelativeOffset || gameObject.transform.parent == null)
		{
			return Offset;
		}
		
		// Searching from the parent keeps this component from finding itself.
		UIDepthOffset depthOffset = NGUITools.FindInParents<UIDepthOffset> (gameObject.transform.parent.gameObject);

		if (depthOffset == null)
		{
			return Offset;
		}
		return Offset + depthOffset.CalculateRelativeOffset();
	}
	
	public void RecalculateWidgets()
	{
		UIWidget[] allWidgets = gameObject.GetComponentsInChildren<UIWidget>(false);
		BetterList<UIWidget> sortedWidgets = new BetterList<UIWidget>();
		
		for (int i = 0; i < allWidgets.Length; i++)
		{
			sortedWidgets.Add(allWidgets[i]);
		}
		
		if (sortedWidgets.size > 0)
		{
			sortedWidgets.Sort (delegate(UIWidget w1, UIWidget w2) { return w1.depth.CompareTo(w2.depth); });
			
			int currentDepth = CalculateRelativeOffset ();
			int lastOldDepth = sortedWidgets[0].depth;

			for (int i = 0; i < sortedWidgets.size; i++)
			{
				UIWidget widget = sortedWidgets[i];

				// Widgets that shared an old depth keep sharing one new depth, and gaps close up:
				// depths 3, 3, 7, 9 with start 10 become 10, 10, 11, 12.
				if (widget.depth == lastOldDepth)
				{
					widget.depth = currentDepth;
				}
				else
				{
					lastOldDepth = widget.depth;
					widget.depth = ++currentDepth;
				}
			}
		}

		//we must recalculate the gloal offset also of nested depthoffsets contained in this one
		UIDepthOffset [] depthOffsets = gameObject.GetComponentsInChildren<UIDepthOffset> (false);
		// Nested offsets run after this pass, so their widgets end up renumbered from their own
		// start.
		for (int i = 0; i < depthOffsets.Length; i++)
		{
			if(depthOffsets[i] == this) continue;
			depthOffsets[i].RecalculateWidgets();
		}
		mCachedGlobalOffset = CalculateRelativeOffset ();
		ClearCachedDepthSize ();
	}

	void ClearCachedDepthSize ()
	{
		mCachedDepthSize = -1;
		// Ancestor spans include this subtree, so their caches are cleared as well, walking up one
		// enclosing offset at a time.
		if (transform.parent)
		{
			UIDepthOffset depthOffset = NGUITools.FindInParents<UIDepthOffset> (transform.parent.gameObject);
			if (depthOffset)
			{
				depthOffset.ClearCachedDepthSize ();
			}
		}
	}

	#endregion
}

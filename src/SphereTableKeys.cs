/*
 * Glides a cursor between KeysDirection buttons using keys, pad buttons and the stick, and scrolls
 * this object vertically so the target stays clear of the top and bottom edge colliders. A step
 * sets movingFrom and movingTo and lerps the cursor over timeToMove; when the step ends, the
 * target becomes currButton and is selected in NGUI. StartCursorMove loads movingDistance when the
 * target is near an edge, and Update drains it into vertical scroll; otherwise the right stick
 * scrolls. The height always stays between alturaMin and alturaMax.
 */
using UnityEngine;

public class SphereTableKeys : MonoBehaviour {

	
	public KeysDirection onEnableSelect;
	public Transform cursor;
	public float alturaMin, alturaMax;
	public BoxCollider topMover, botMover;
	public bool locked, selectOnStart;
	
	/// <summary>
	/// Seconds each glide lasts, which is also the minimum pause between held-input steps.
	/// </summary>
	private float timeToMove = 0.09f;
	/// <summary>
	/// Distance to an edge collider below which a target triggers scrolling.
	/// </summary>
	private float separationFromBorders = 6.2f;
	
	/// <summary>
	/// A non-null movingFrom means a glide is in progress. previousMovingTo keeps the last target
	/// so edge checks still work after movingTo is cleared.
	/// </summary>
	private KeysDirection currButton, movingFrom, movingTo, previousMovingTo;
	
	/// <summary>
	/// Starting far in the past means the first input is never throttled.
	/// </summary>
	private float lastDirAt = -100f;
	private float lastMove = -100f;

	/// <summary>
	/// Direction of the current glide, which GetKeyDir uses to ignore reversing input.
	/// </summary>
	private int vertical, horizontal;
	private float lastWheelInput;
	/// <summary>
	/// Pending scroll amount; a positive value lowers localPosition.y and a negative value raises
	/// it.
	/// </summary>
	private float movingDistance;
	/// <summary>
	/// Height restored on enable when First was overridden; it is set through AlturaPrev.
	/// </summary>
	private float otherAltura;
	
	private Vector3 initCursorPos = Vector3.zero;
	private KeysDirection first;
	
	private PersistentData pData;
	private LevelEnemies lvlEnemies;
	
	private void Awake()
	{
		pData = PersistentData.FindPersistenData();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}
	
	public KeysDirection First
	{
		// Falls back to onEnableSelect when no override is set.
		get{ return first != null? first : onEnableSelect;}
		set{first = value;}
	}
	
	public void AlturaPrev(float altura)
	{
		otherAltura = altura;
	}
	
	void OnEnable ()
	{
		if(selectOnStart)
		{
			cursor.parent = transform;
			UICamera.selectedObject = 
			UICamera.lastSelected = 
			UICamera.hoveredObject = First.gameObject;
			previousMovingTo = currButton = First;
			cursor.position = currButton.transform.position;
			// Starting from the default button resets the height to alturaMin with no glide. A
			// custom First restores the saved height and glides to that button, so edge scrolling
			// can apply.
			bool moveFromStart = First == onEnableSelect;
			movingFrom = null;
			movingTo = (moveFromStart)? null : First;
			transform.localPosition = new Vector3(transform.localPosition.x,
												  (moveFromStart)? alturaMin : otherAltura,
												  transform.localPosition.z);
			if(!moveFromStart)
				StartCursorMove(First);
		}
	}
	
	void OnDisable ()
	{
		// Resets so that the next enable without selectOnStart starts again from the default
		// button.
		currButton = onEnableSelect;
		movingDistance = 0;
		movingFrom = null;
		movingTo = null;
	}
	
	void Update ()
	{
		// Nothing moves, not even the scroll, unless lvlEnemies reports PadConnected and NGUI
		// control isn't blocked; lvlEnemies must not be null here.
		if(!lvlEnemies.PadConnected || UICamera.blockControl)
			return;
		
		// Each axis adds the analog value truncated to an int (so only full deflection counts),
		// the keys and the pad buttons. For example, the up key plus full stick up gives 2, while
		// pressing up and down together gives 0.
		int v = (int)InputManager.GetAxis("Vertical") + GetDirection(pData.GetKeyInfo("up").primaryKey, pData.GetKeyInfo("down").primaryKey) + GetPadDirection("use2", "map");
		int h = (int)InputManager.GetAxis("Horizontal") + GetDirection(pData.GetKeyInfo("right").primaryKey, pData.GetKeyInfo("left").primaryKey) + GetPadDirection("use3", "use1");
		
		// Pending scroll stops once the target, or the last target if there is none, is at least
		// separationFromBorders away from the edge it was moving towards.
		if(movingDistance != 0)
		{
			if(movingTo != null)
			{
				Vector3 top = topMover.ClosestPointOnBounds(movingTo.transform.position);
				Vector3 bot = botMover.ClosestPointOnBounds(movingTo.transform.position);
				
				if(movingDistance < 0 && Vector3.Distance(movingTo.transform.position, bot) >= separationFromBorders)
					movingDistance = 0;
				if(movingDistance > 0 && Vector3.Distance(movingTo.transform.position, top) >= separationFromBorders)
					movingDistance = 0;
			}
			else if(previousMovingTo != null)
			{
				Vector3 top = topMover.ClosestPointOnBounds(previousMovingTo.transform.position);
				Vector3 bot = botMover.ClosestPointOnBounds(previousMovingTo.transform.position);
				
				if(movingDistance < 0 && Vector3.Distance(previousMovingTo.transform.position, bot) >= separationFromBorders)
					movingDistance = 0;
				if(movingDistance > 0 && Vector3.Distance(previousMovingTo.transform.position, top) >= separationFromBorders)
					movingDistance = 0;
			}
		}
		
		// Snaps tiny remainders to zero so the decay actually ends.
		if(Mathf.Abs(movingDistance) < 0.000001f)
			movingDistance = 0;
		
		// Example with fixedDeltaTime 0.02 and movingDistance 10: vel is 0.6, so posY drops by
		// 0.06 this frame and movingDistance also drops by 0.06.
		float wheelAccel = movingDistance * Time.fixedDeltaTime * 3;
		float vel = wheelAccel;
		
		if(movingFrom != null)
		{
			// During a glide, new input can redirect it to a neighbour of movingFrom.
			KeysDirection currentDir = GetKeyDir(movingFrom, v, h);
			if(currentDir != null && currentDir != movingTo)
				StartCursorMove(currentDir);
			
			// The lerp factor goes past 1 after timeToMove, but Vector3.Lerp clamps it, so the
			// cursor rests on the target.
			cursor.position = Vector3.Lerp(initCursorPos, movingTo.transform.position,(Time.realtimeSinceStartup - lastDirAt)/timeToMove);
			
			if(Time.realtimeSinceStartup > lastDirAt + timeToMove)
			{
				horizontal = vertical = 0;
				currButton = movingTo;
			
				UICamera.SetSelected(UICamera.hoveredObject = currButton.gameObject,true);

				previousMovingTo = movingTo;
				movingFrom = movingTo = null;
				lastMove = Time.realtimeSinceStartup;
				// With no input held, lastMove is pulled back so the next press moves at once;
				// held input waits timeToMove before repeating.
				if(v == 0 && h == 0)
				{
					lastMove -= timeToMove;
				}
			}
		}
		else if(Time.realtimeSinceStartup > lastMove + timeToMove)
		{
			// When idle and the throttle has expired, a new step starts unless the grid is locked.
			KeysDirection newDir = GetKeyDir(currButton, v, h);
			if(newDir != null && !locked)
			{
				lastDirAt = Time.realtimeSinceStartup;
				lastMove = Time.realtimeSinceStartup;
				movingFrom = currButton;
				vertical = v; horizontal = h;
				
				StartCursorMove(newDir);
			}
		}
		else if(v == 0 && h == 0)
		{
			// Releasing all input clears the throttle, so the next press isn't delayed.
			lastMove = -timeToMove;
		}
		
		// The right stick scrolls only when no edge scroll is pending, at one third of its value,
		// and using it is reported to lvlEnemies.
		if((vel == 0 || movingDistance == 0) && !locked)
		{
			vel = InputManager.GetRStickYAxis() / 3;
			if(vel != 0)
				lvlEnemies.UsePad();
		}
		else
		{
			movingDistance -= vel * Time.fixedDeltaTime * 5;
		}
		
		// Reaching either height limit also cancels any pending scroll.
		float posY = transform.localPosition.y - vel * Time.fixedDeltaTime * 5;
		if(posY > alturaMax)
		{
			posY = alturaMax;
			movingDistance = 0;
		}
		else if(posY < alturaMin)
		{
			posY = alturaMin;
			movingDistance = 0;
		}
		
		transform.localPosition = new Vector3(transform.localPosition.x, posY, transform.localPosition.z);
	}
	
	
	/// <summary>
	/// Maps the input signs to one of baseButton's eight neighbour links; a missing link returns
	/// null. Input opposite to the current glide direction is dropped. For example, while gliding
	/// up (vertical 1), pressing down (v -1) returns baseButton itself, and with no input at all
	/// the result is null.
	/// </summary>
	private KeysDirection GetKeyDir(KeysDirection baseButton, int v, int h)
	{
		bool isMoving = v != 0 || h != 0;
		
		if((vertical > 0 && v < 0) || (vertical < 0 && v > 0))
			v= 0;
		if((horizontal > 0 && h < 0) || (horizontal < 0 && h > 0))
			h= 0;
		
		if(v > 0)
		{
			if(h < 0)
				return baseButton.upleft;
			else if(h > 0)
				return baseButton.upright;
			else
				return baseButton.up;
		}
		else if(v < 0)
		{
			if(h < 0)
				return baseButton.downleft;
			else if(h > 0)
				return baseButton.downright;
			else
				return baseButton.down;
		}
		else 
		{
			if(h < 0)
				return baseButton.left;
			else if(h > 0)
				return baseButton.right;
		}
		return (isMoving)? baseButton : null;
	}
	
	/// <summary>
	/// Sets only movingFrom; Update's glide branch reads movingTo, so a target must also be set.
	/// </summary>
	public void MoveFromStart()
	{
		movingFrom = onEnableSelect;
	}
	
	/// <summary>
	/// Starts a glide from the cursor's current position and restarts the timer. Edge scroll
	/// applies when the target is within separationFromBorders of the top edge while above
	/// alturaMin, or of the bottom edge while below alturaMax.
	/// </summary>
	public void StartCursorMove(KeysDirection nextDir)
	{
		initCursorPos = cursor.position;
		lastDirAt = Time.realtimeSinceStartup;
		previousMovingTo = movingTo;
		movingTo = nextDir;
		
		Vector3 top = topMover.ClosestPointOnBounds(movingTo.transform.position);
		Vector3 bot = botMover.ClosestPointOnBounds(movingTo.transform.position);
		
		if(transform.localPosition.y > alturaMin
		&& Vector3.Distance(movingTo.transform.position, top) < separationFromBorders)
        {
            // movingDistance is 1.5 times the vertical gap from a reference point, built from the
            // collider bounds, to the target; a reference y of 50 and a target y of 44 give 9.
            Vector3 botDist = topMover.transform.TransformDirection(topMover.bounds.center + topMover.bounds.size);
            movingDistance = (botDist.y - movingTo.transform.position.y) * 1.5f;
        }
		else if(transform.localPosition.y < alturaMax
		&& Vector3.Distance(movingTo.transform.position, bot) < separationFromBorders)
        {
            Vector3 botDist = botMover.transform.TransformDirection(botMover.bounds.center - botMover.bounds.size);
            movingDistance = (botDist.y - movingTo.transform.position.y) * 1.5f;
        }
		else
		{
			movingDistance = 0;
		}
		
		UICamera.SetSelected(UICamera.hoveredObject = nextDir.gameObject,true);

		if(!nextDir.gameObject.activeInHierarchy)
			Hover(nextDir.gameObject);
	}
	
	/// <summary>
	/// Snaps the cursor straight onto the hovered button and makes it current, so the started glide
	/// begins and ends at the same point. The target must be a GameObject with KeysDirection, and
	/// the call is ignored when that button is already the target.
	/// </summary>
	public void Hover(Object target)
	{
		KeysDirection dir = ((GameObject)target).GetComponent<KeysDirection>();
		if(movingTo != dir)
		{
			cursor.transform.position = dir.transform.position;
			StartCursorMove(dir);
			currButton = dir;
		}
	}
	
	public GameObject GetCurrButton()
	{
		// Falls back to the default button when nothing is current.
		if(currButton != null)
			return currButton.gameObject;
		return onEnableSelect.gameObject;
	}
									  
	private int GetPadDirection(string positive, string negative)
	{
		// Returns +1 or -1 for a single held pad key, and 0 when both or neither are held.
		int dir = 0;
		if(pData.GetPadKey(positive, PressStyle.ANY))
			dir++;
		if(pData.GetPadKey(negative, PressStyle.ANY))
			dir--;
		return dir;
	}
	

	private int GetDirection (KeyCode primaryC, KeyCode secondaryC)
	{
		// The same idea for keyboard keys: both held cancel out to 0.
		int dir = 0;
		if(Input.GetKey(primaryC))
			dir ++;
		if(Input.GetKey(secondaryC))
			dir --;
		return dir;
	}
}

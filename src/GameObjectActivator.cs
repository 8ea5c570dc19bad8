/*
 * Turns a list of scene objects on or off when a Player-tagged object, or a child of one, enters
 * or leaves this trigger. Switching can be spread over time, and the trigger can destroy itself.
 * Awake puts the items into their resting state (active equals reversed) unless ignoreAwakeState
 * is set, and can flatten each item's whole child hierarchy into the list. Any DestroyBySwitch
 * that reports WantsToBeDestroyed blocks all activation. ForceEnter and ForceExit run Awake
 * themselves if it has not run yet.
 */
using UnityEngine;
using System.Collections;
using System;

public class GameObjectActivator : MonoBehaviour
{
    private bool isInside;
    private bool init;

    public GameObject[] activableItems;
    public bool worksOnEnter = true;
    public bool destroyOnEnter;
    public bool worksOnExit = true;
    public bool destroyOnExit;
    public bool ignoreAwakeState;

    public bool reversed;

    public float enterTime;
    public float exitTime;

    public bool getChildrensFromActivables;

    public string messageOn = string.Empty, messageOff = string.Empty;

    private string usedTag = "Player";

    private bool canActivate = true;

    void Awake()
    {
	// The init flag keeps Awake from running twice when ForceEnter or ForceExit calls it before
	// Unity does.
	if(!init)
	{
	    DestroyBySwitch[] destroyables = GetComponents<DestroyBySwitch>();
	    foreach(DestroyBySwitch d in destroyables)
	    {
		if(d.WantsToBeDestroyed())
		{
		    canActivate = false;
		}
	    }
	    init = true;
	    if(canActivate)
	    {
		if(getChildrensFromActivables)
		{
		    // Each item is followed by all of its descendants in depth-first order, and null items
		    // are dropped. The array grows by one slot per element.
		    GameObject[] actualItems = new GameObject[0];
		    foreach(GameObject item in activableItems)
		    {
			if(item != null)
			{
			    Array.Resize(ref actualItems, actualItems.Length + 1);
			    actualItems[actualItems.Length - 1] = item;
			    foreach(GameObject child in GetChildren(item))
			    {
				Array.Resize(ref actualItems, actualItems.Length + 1);
				actualItems[actualItems.Length - 1] = child;
			    }
			}
		    }
		    activableItems = actualItems;
		}

		if(!ignoreAwakeState)
		{
		    foreach(GameObject item in activableItems)
		    {
			if(item != null)
			{
			    item.SetActive(reversed);
			}
		    }
		}
	    }
	}
    }

    GameObject[] GetChildren(GameObject parent)
    {
	GameObject[] children = new GameObject[0];

	if(parent != null)
	{
	    for(int i = 0; i < parent.transform.childCount; i++)
	    {
		Array.Resize(ref children, children.Length + 1);
		GameObject child = parent.transform.GetChild(i).gameObject;
		children[children.Length - 1] = child;
		foreach(GameObject secondChild in GetChildren(child))
		{
		    Array.Resize(ref children, children.Length + 1);
		    children[children.Length - 1] = secondChild;
		}
	    }
	}

	return children;
    }

    void OnTriggerEnter(Collider other)
    {
	if(!isInside)
	{
	    if(CorrectTag(other.gameObject))
	    {
		ForceEnter();
	    }
	}
    }

    public void ForceEnter()
    {
	if(!init)
	{
	    Awake();
	}
	if(canActivate)
	{
	    isInside = true;

	    if(worksOnEnter)
	    {
		if(enterTime <= 0)
		{
		    foreach(GameObject g in activableItems)
		    {
			Activate(g, !reversed);
		    }
		}
		else
		{
		    // Stops the opposite staggered switch first, so the two coroutines do not toggle the
		    // same items against each other.
		    StopCoroutine("DeactivateGobsInTime");
		    StartCoroutine("ActivateGobsInTime");
		}
	    }
	    if(destroyOnEnter)
	    {
		// A staggered switch destroys the object once its last item has switched.
		if(worksOnEnter && enterTime > 0) canActivate = false;
		else DestroyThis();
	    }
	}
    }
    void DestroyThis()
    {
	Destroy(gameObject);
    }

    /// <summary>
    /// Item i switches at startTime + enterTime * i / count. For example, 4 items with enterTime 2
    /// switch at 0, 0.5, 1 and 1.5 seconds.
    /// </summary>
    IEnumerator ActivateGobsInTime()
    {
	float startTime = Time.time;
	for(int i = 0; i < activableItems.Length; i++)
	{
	    while(Time.time < Mathf.Lerp(startTime, startTime + enterTime, (float)i / (float)activableItems.Length))
	    {
		yield return 0;
	    }
	    Activate(activableItems[i], !reversed);
	}
	if(destroyOnEnter && !canActivate)
	{
	    DestroyThis();
	}
    }
    IEnumerator DeactivateGobsInTime()
    {
	float startTime = Time.time;
	for(int i = 0; i < activableItems.Length; i++)
	{
	    while(Time.time < Mathf.Lerp(startTime, startTime + exitTime, (float)i / (float)activableItems.Length))
	    {
		yield return 0;
	    }
	    Activate(activableItems[i], reversed);
	}
	if(destroyOnExit && !canActivate)
	{
	    DestroyThis();
	}
    }
    void OnTriggerExit(Collider other)
    {
	if(isInside)
	{
	    if(CorrectTag(other.gameObject))
	    {
		ForceExit();
	    }
	}
    }

    public void ForceExit()
    {
	if(!init)
	{
	    Awake();
	}
	if(canActivate)
	{
	    isInside = false;
	    if(worksOnExit)
	    {
		if(exitTime <= 0)
		{
		    foreach(GameObject g in activableItems)
		    {
			Activate(g, reversed);
		    }
		}
		else
		{
		    StopCoroutine("ActivateGobsInTime");
		    StartCoroutine("DeactivateGobsInTime");
		}
	    }
	    if(destroyOnExit)
	    {
		if(worksOnExit && exitTime > 0) canActivate = false;
		else DestroyThis();
	    }
	}
    }

    /// <summary>
    /// Walks up the parent chain until it finds a Player-tagged object. The bool cast is Unity's
    /// check that the object still exists.
    /// </summary>
    bool CorrectTag(GameObject son)
    {
	if(son.CompareTag(usedTag))
	{
	    return (bool)son;
	}
	if(son.transform.parent != null)
	{
	    return CorrectTag(son.transform.parent.gameObject);
	}
	return false;
    }

    /// <summary>
    /// When a message name is set, turning on activates the object first so it can receive the
    /// message. Turning off leaves the object active and only sends the message.
    /// </summary>
    void Activate(GameObject gob, bool turnOn)
    {
	if(gob != null)
	{
	    string method = turnOn ? messageOn : messageOff;

	    if(!System.String.IsNullOrEmpty(method))
	    {
		if(turnOn) gob.SetActive(turnOn);
		gob.SendMessage(method);
	    }
	    else
	    {
		gob.SetActive(turnOn);
	    }
	}
    }

    public bool PlayerIsInside
    {
	get
	{
	    return isInside;
	}
    }

    /// <summary>
    /// Applies the enter state to every item at once, whatever the trigger state.
    /// </summary>
    public void SetVisibleOn()
    {
	for(int i = 0; i < activableItems.Length; i++)
	{
	    Activate(activableItems[i], !reversed);
	}
    }
    public void SetVisibleOff()
    {
	for(int i = 0; i < activableItems.Length; i++)
	{
	    Activate(activableItems[i], reversed);
	}
    }

}

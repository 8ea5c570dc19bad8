/*
 * A grid button that links to its eight neighbours and, when clicked, tells NGUI that it was
 * selected.
 */
using UnityEngine;

public class KeysDirection : MonoBehaviour
{	
	public KeysDirection up,right,down,left,upright,upleft,downright,downleft;
	
	void OnClick()
	{
		UICamera.Notify(gameObject, "OnSelect" ,(object)true);
	}
}

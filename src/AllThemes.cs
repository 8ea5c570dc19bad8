/*
 * Names three music themes numbered 0 to 2, with None at -1.
 */
using UnityEngine;

public enum AllThemes
{
	None=-1,
	Main=0,
	Battle,
	Alternative
};

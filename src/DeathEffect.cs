/*
 * Names three death visuals, Fade, Dissolve and Rim, numbered 0 to 2 by default.
 */
using UnityEngine;

public enum DeathEffect
{
	Fade,
	Dissolve,
	Rim,
}

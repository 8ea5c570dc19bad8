/*
 * Names two shadowmap modes for light shafts: Dynamic is 0 and Static is 1.
 */
using UnityEngine;


public enum LightShaftsShadowmapMode
{
	Dynamic,
	Static
};

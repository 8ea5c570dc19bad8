/*
 * Pairs a name with its shortened form in one serializable value.
 */
using System;

[Serializable]
public struct DoubleString
{
	public string name;
	public string shortened;
}

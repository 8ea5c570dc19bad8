/*
 * Numbers its three levels from 1, so EASY is 1, MEDIUM 2 and NEWGAMEPLUS 3; no member is 0.
 */
using UnityEngine;

public enum E_DLevel
{
    EASY = 1,
    MEDIUM,
    NEWGAMEPLUS
};

/*
 * Serializable record of one upgradeable skill: its current level, the per-rank player-level
 * requirements and which prerequisite skills have been linked. Reset sets the level and sizes the
 * link flags to dependeDe. ActivateLink by skill marks every matching prerequisite index, and
 * ActiveLink reads one. MeetsNextLvlReq reads the player level from PersistentData, and Activar
 * hands the record to PersistentData.
 */
using UnityEngine;
using System;

[System.Serializable]
public class LvlImprove {

    public bool isAir;
    public ImproveSkill skill;
    public int nivel;
    public string type;
    public string damage;
    public ImproveSkill link;
    public ImproveSkill[] dependeDe;
    public ImproveLink[] linkDependencia;
    public int[] lvlReq;
    /// <summary>
    /// Private, so Unity does not serialize it; ActivateLink recreates or grows it to match
    /// dependeDe.
    /// </summary>
    private bool[] dependenciasActivas;
    public string cost;
    public string costValue;
    public string[] costsPerLevel;
    public string video;
    public string[] desc;
    public string unlockedSkill = string.Empty;
    public PlayerNames player = PlayerNames.None;
    public int preferedSlot = -1;
    public int extraSlot = -1;

    public LvlImprove()
    {
        Reset();
    }

    public void Activar()
    {
        PersistentData pData = PersistentData.FindPersistenData();
        if(pData != null)
            pData.ActiveImprove(this);
    }

    public void Reset()
    {
        // A record whose skill is None counts as already active at level 1; real skills start at
        // 0.
        nivel = (int)skill != (int)ImproveSkill.None ? 0 : 1;

        if (dependeDe == null)
            dependeDe = new ImproveSkill[0];
        dependenciasActivas = new bool[dependeDe.Length];
    }

    public bool IsActive()
    {
        return nivel > 0;
    }

    public bool IsActive(int lvl)
    {
        return nivel >= lvl;
    }

    public bool ActiveLink(int linkNum)
    {
        // Missing or out-of-range flags read as inactive.
        if (dependenciasActivas == null || dependenciasActivas.Length <= linkNum) return false;
        return dependenciasActivas[linkNum];
    }

    public void ActivateLink(int linkNum)
    {
        if (dependenciasActivas == null)
        {
            dependenciasActivas = new bool[dependeDe.Length];

        }

        // Grows when dependeDe has gained entries since the flags were sized.
        if(dependenciasActivas.Length < dependeDe.Length)
        {
            Array.Resize(ref dependenciasActivas, dependeDe.Length);
        }

        dependenciasActivas[linkNum] = true;
    }

    public void ActivateLink(ImproveSkill skillLink)
    {
        for (int i = 0; i < dependeDe.Length; i++)
        {
            if (dependeDe[i] == skillLink)
            {
                ActivateLink(i);
            }
        }
    }

    public bool IsMaxed()
    {
        return nivel >= MaxLevel() ;
    }

    public int MaxLevel()
    {
        // An empty lvlReq still allows one level; three requirements give a maximum of 3.
        return Mathf.Max(lvlReq.Length,1) ;
    }

    public int LevelReq(int rank)
    {
        // Ranks past the table need player level 0.
        if (lvlReq == null || rank >= lvlReq.Length) return 0;
        return lvlReq[rank];
    }

    public bool MeetsNextLvlReq()
    {
        if (IsMaxed()) return false;
        // nivel counts levels already gained, so lvlReq[nivel] is the next level's requirement; at
        // level 1 it reads lvlReq[1].
        if(lvlReq.Length > 0)
        return PersistentData.FindPersistenData().GetPlayerLevel() >= lvlReq[nivel];
        return true;
    }

    public void SetState(int state)
    {
        nivel = state;
    }
}

/*
 * When the level names a set of alternative materials, passes that set to each listed
 * MaterialFader as its base materials.
 */
using UnityEngine;

public class MaterialList : MonoBehaviour {

	public MatList[] materialsList;
	public MaterialFader[] faders;
	void Awake () {
		LevelEnemies levelData = LevelEnemies.GetLevelEnemies();
		
		// The enum value is the index into materialsList, and DEFAULT or an index past the end
		// keeps the faders as they are.
		if(levelData.alternativeMaterials != MaterialType.DEFAULT && materialsList.Length > (int)levelData.alternativeMaterials)
		{
			foreach(MaterialFader fad in faders)
			{
				fad.OverrideBaseMaterials(materialsList[(int)levelData.alternativeMaterials].mats);
			}
		}
	}
}

[System.Serializable]
public class MatList
{
	public Material[] mats;
}

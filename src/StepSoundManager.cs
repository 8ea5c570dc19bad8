/*
 * Chooses footstep and dodge sounds for whatever a step ray hit. GetSoundIndex turns the hit into
 * an index. In the base game it matches the collider's tag against soundTags. In the expansion it
 * returns -2 while a forced clip is set, or the sound mapped to the dominant terrain texture when
 * the ray hit the active terrain, or otherwise the tag match. GetAudioClip and GetDodgeClip map
 * that index to a clip, and in the expansion the forced clip wins. ForceSound raises a flag that
 * callers read with MustUpdateSounds and clear with MarkSoundAsUpdated.
 */
using UnityEngine;

public class StepSoundManager : MonoBehaviour {
    /// <summary>
    /// Filled lazily by GetStepSoundManager with the first instance found in the scene.
    /// </summary>
    public static StepSoundManager Instance;

    public AudioClip defaultClip;

    /// <summary>
    /// soundClips, dodgeClips and soundTags run in parallel: a tag's position in soundTags is the
    /// index into both clip arrays, and TextureIndexer.soundIndex points into the same range.
    /// </summary>
    public AudioClip[] soundClips;
    public AudioClip[] dodgeClips;
    public TextureIndexer[] soundByTexture;

    public string[] soundTags;

    private AudioClip forcedSound;

    PersistentData pData;

    private bool forceUpdate;

    public static StepSoundManager GetStepSoundManager()
    {
        if (Instance == null)
        {
            Instance = FindObjectOfType(typeof(StepSoundManager)) as StepSoundManager;
        }

        return Instance;
    }

    // Use this for initialization
    void Awake()
    {
        pData = PersistentData.FindPersistenData();
    }

    /// <summary>
    /// Does the same search as GetIndexByTag, but on a plain string with exact equality; returns -1
    /// when the tag is absent.
    /// </summary>
    public int hasAsignedTag(string newTag)
    {
        for (int i = 0; i < this.soundTags.Length; i++)
        {
            string sTag = this.soundTags[i];
            if (sTag == newTag)
            {
                return i;
            }                
        }

        return -1;
    }

    //tags of obstacles (determinates clip if has no clip determinated over terrain
    private int GetIndexByTag(RaycastHit hit) {
        for (int i = 0; i < soundTags.Length; i++) {
            if (hit.collider.CompareTag(soundTags[i])) {
                return i;
            }
        }
        return -1;
    }

    public int GetSoundIgnoringTerrainAndForced (RaycastHit hit) {
        return GetIndexByTag (hit);
    }

    public int GetSoundIndex(RaycastHit hit)
    {
        int retVal = -1;

        if (!pData.IsDlc) {
            return GetIndexByTag (hit);
        } else if (forcedSound != null) {
            // -2 is outside every clip range; GetAudioClip and GetDodgeClip return the forced clip
            // first anyway, since their expansion test is true on this path.
            return -2;
        } else if (soundByTexture.Length > 0 && Terrain.activeTerrain != null && hit.collider.gameObject == Terrain.activeTerrain.gameObject) {

            //get material
            Terrain terrain = Terrain.activeTerrain;
            TerrainData terrainData = terrain.terrainData;
            // Maps the world hit point to an alphamap texel; for example, a terrain at x 0 that is
            // 500 wide with a 512 alphamap, hit at x 250, gives (250/500)*512 = 256.
            int terrainX = (int)(((hit.point.x - terrain.transform.position.x) / terrainData.size.x) * terrainData.alphamapWidth);
            int terrainZ = (int)(((hit.point.z - terrain.transform.position.z) / terrainData.size.z) * terrainData.alphamapHeight);
            float[,,] splatMix = terrainData.GetAlphamaps(terrainX, terrainZ, 1, 1);
            //splatMix.Length = terrainData.alphamapLayers and splatMix[x,x,x] = mix of materials
            //biggets value index = biggest terrain texture index
            int biggestIndex = 0;
            // Reading one texel gives a [1,1,layers] array, so only k varies and biggestIndex ends
            // as the layer with the largest weight; ties keep the lower layer, and all-zero
            // weights leave layer 0.
            float maxValue = 0;
            int i, j, k;
            for (i = 0; i < splatMix.GetLength(0); i++) {
                for (j = 0; j < splatMix.GetLength(1); j++) {
                    for (k = 0; k < splatMix.GetLength(2); k++) {
                        if (splatMix[i, j, k] > maxValue) {
                            maxValue = splatMix[i, j, k];
                            biggestIndex = k;
                        }
                    }
                }
            }

            //Get CLips from indexbytexture array
            foreach (TextureIndexer indexTexture in soundByTexture) {
                // When no texture matches, the code falls through to retVal -1, which GetAudioClip
                // turns into defaultClip and GetDodgeClip into null.
                if (indexTexture.texture == terrainData.splatPrototypes[biggestIndex].texture) {
                    return indexTexture.soundIndex;
                }
            }

        } else {
            return GetIndexByTag (hit);
        }

        return retVal;
    }

    public AudioClip GetAudioClip(int index)
    {
        if (pData.IsDlc && forcedSound != null) {
            return forcedSound;
        }

        if (index >= 0 && index < soundClips.Length)
        {
            return soundClips[index];
        } else {
            return defaultClip;
        }
    }

    public AudioClip GetDodgeClip (int index) {
        if (pData.IsDlc && forcedSound != null) {
            return forcedSound;
        }

        if (index >= 0 && index < dodgeClips.Length) {
            return dodgeClips [index];
        } else {
            return null;
        }
    }

    public void ForceSound (AudioClip newSound) {
        // Setting the same clip again does not raise the flag; passing null clears a forced clip
        // and raises the flag if one was set.
        if (newSound != forcedSound) {
            forcedSound = newSound;
            forceUpdate = true;
        }
    }

    public bool MustUpdateSounds () {
        return forceUpdate;
    }

    public void ForceSoundUpdate () {
        forceUpdate = true;
    }

    public void MarkSoundAsUpdated () {
        forceUpdate = false;
    }
}

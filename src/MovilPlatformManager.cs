/*
 * Parents the player-side objects to a moving platform while the player is inside its trigger, so
 * they ride along. Each physics step with the player inside, a ray from 4.5 units above the player
 * looks for a platform on hitLayer. A hit parents the bearer, and outside DLC the ergo object, to
 * the hit transform; a miss unparents both.
 */
using UnityEngine;





public class MovilPlatformManager : MonoBehaviour {

    private LevelEnemies lvlEnemies;

    public float distanceToDetect = 5;

    public LayerMask hitLayer;

    void Start()
    {

        lvlEnemies = LevelEnemies.GetLevelEnemies();
        pData = PersistentData.FindPersistenData();

    }
    private PersistentData pData;
    void OnTriggerStay(Collider c)
    {

        if (c.tag == "Player")
        {

            RaycastHit hit = new RaycastHit();
            // Cast along the player's own down axis, up to distanceToDetect.
            if (Physics.Raycast(lvlEnemies.PlayerGObj.transform.position + Vector3.up * 4.5f, -lvlEnemies.PlayerGObj.transform.up, out hit, distanceToDetect, hitLayer))
            {
                // Reparents only while the player object itself has no parent.
                if (lvlEnemies.PlayerGObj.transform.parent == null)
                {

                    lvlEnemies.GetBearer().transform.parent = hit.transform;
                    if(!pData.IsDlc) lvlEnemies.GetErgo().transform.parent = hit.transform;
                }

            }
            else
            {
                lvlEnemies.GetBearer().transform.parent = null;
                if (!pData.IsDlc) lvlEnemies.GetErgo().transform.parent = null;
            }
        }
    }

    void OnTriggerExit(Collider c)
    {
        if (c.tag == "Player")
        {
            lvlEnemies.GetBearer().transform.parent = null;
            if (!pData.IsDlc) lvlEnemies.GetErgo().transform.parent = null;
        }
    }
}

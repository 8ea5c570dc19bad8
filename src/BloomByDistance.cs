/*
 * Raises camera bloom as the player moves away from this object. Once the player reaches
 * toDistance, it can send a message to a target and then freeze.
 */
using UnityEngine;

public class BloomByDistance : MonoBehaviour
{
    public float fromDistance;
    public float toDistance = 500;
    public float normalBloom = 0.7f;
    public float maxBloom = 5;

    public GameObject maxDistanceMsgTarget;
    public string maxDistanceMsg = string.Empty;
    public bool finishOnMsg = true;

    private bool blocked = false;

    private float currBloom = 0.7f;

    private MouseCamera cam;
    private LevelEnemies lvlEnemies;

    private void Start()
    {
        lvlEnemies = LevelEnemies.GetLevelEnemies();

        cam = Camera.main.GetComponent<MouseCamera>();
    }

    void Update()
    {
        float dist = Vector3.Distance(transform.position, lvlEnemies.PlayerGObj.transform.position);
        if (!blocked)
        {
            // The currBloom check keeps updating after the player comes back inside fromDistance,
            // until bloom has returned exactly to normalBloom.
            if (dist > fromDistance || currBloom != normalBloom)
            {
                // Lerp clamps its amount, so bloom stays at normalBloom inside fromDistance and at
                // maxBloom beyond toDistance. With from 0, to 500 and defaults, a player 250 away
                // gives 0.7 + 0.5 × 4.3 = 2.85.
                float lerpAmount = (dist - fromDistance) / (toDistance - fromDistance);
                currBloom = Mathf.Lerp(normalBloom, maxBloom, lerpAmount);
                cam.SendMessage("SetIntensity", currBloom);
                if (dist >= toDistance)
                {
                    if (maxDistanceMsgTarget != null)
                    {
                        maxDistanceMsgTarget.SendMessage(maxDistanceMsg);
                        if (finishOnMsg)
                        {
                            // Once blocked, Update no longer changes bloom, so it stays at its
                            // last value.
                            blocked = true;
                        }
                    }
                }
            }
        }
    }
}

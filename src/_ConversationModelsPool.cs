/*
 * Instantiates each configured model once in Awake under parent, or under this object when parent
 * is unset, applies its local pose and keeps the instances for lookup by name.
 */
using UnityEngine;
using System.Collections;

public class ConversationModelsPool : MonoBehaviour {
    public ConversationModel[] allModels;
    public Transform parent;

    /// <summary>
    /// Grown by one slot per created instance, so models without a prefab leave no gap in the
    /// array.
    /// </summary>
    GameObject[] instancedModels = new GameObject[0];

    void Awake() {
        if (parent == null) {
            parent = this.transform;
        }

        instancedModels = new GameObject[0];
        foreach (ConversationModel cm in allModels) {
            if (cm.model != null) {
                Transform t = ((GameObject)Instantiate(cm.model)).transform;
                t.parent = parent;
                t.localPosition = cm.localPos;
                t.localScale = cm.localScale;
                t.localEulerAngles = cm.eulerRot;
                // Using the prefab name removes the (Clone) suffix that Instantiate adds.
                t.name = cm.model.name;

                System.Array.Resize(ref instancedModels, instancedModels.Length + 1);
                instancedModels[instancedModels.Length - 1] = t.gameObject;
                t.gameObject.SetActive(true);
            }
        }
    }

    IEnumerator ActiveModelForOneFrame(GameObject model) {
        model.SetActive(true);
        yield return 0;
        model.SetActive(false);
    }

    public GameObject[] GetInstancedModels() { return instancedModels; }
    public Transform Find(string modelName) {
        foreach (GameObject go in instancedModels) {
            // This is a substring match and the first hit wins, so a name contained in another
            // model's name can return that other model.
            if (go.name.Contains(modelName)) return go.transform;
        }

        return null;
    }
}

[System.Serializable]
public class ConversationModel {
    public GameObject model;
    public Vector3 localPos = Vector3.zero;
    public Vector3 eulerRot = Vector3.zero;
    public Vector3 localScale;
}

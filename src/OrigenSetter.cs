/*
 * Stores an origin object, passes it to the linked AttackInfo, and later sends that object each
 * message named in msgsToOrigen; nothing is sent until SetOrigen gives a non-null object.
 */
using UnityEngine;

public class OrigenSetter : MonoBehaviour {

	public AttackInfo target;
    public string[] msgsToOrigen;

    private GameObject origen;

    public void SetOrigen(GameObject origenGob)
    {
        origen = origenGob;
        target.SetOrigen(origen);
    }

    public void SendMessagesToOrigen()
    {
        if(origen != null)
        {
            foreach(string msg in msgsToOrigen)
            {
                origen.SendMessage(msg);
            }
        }
    }
}

/*
 * Calls UpdateVolume on every listed PlaySound once per frame, from a single Update.
 */
using UnityEngine;

public class SoundUpdater : MonoBehaviour {

	// en lugar de Update para cada sonido, actualiza el volumen todos los sonidos a la vez
	public PlaySound[] soundsAfected;


	void Update(){
		foreach(PlaySound ps in soundsAfected){
			ps.UpdateVolume();
		}
	}


}

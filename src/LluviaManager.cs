/// <summary>
/// Lluvia manager.
/// Maneja la lluvia del escenario Mirador 1.
/// </summary>
using UnityEngine;

public class LluviaManager : MonoBehaviour {

	//		Particle system de la lluvia
	public ParticleSystem particle;


	//		Collider que hace que la lluvia se detenga
	public GameObject colliderLluvia;

	//		Colliders extra que detienen la lluvia
	public GameObject[] extraColliders;

	/// <summary>
	/// Handlea el estado de la lluvia.
	/// </summary>
	/// <param name="state">If set to <c>true</c> state.</param>
	public void SetRain(bool state){
		//		Spawneo o no la lluvia
		ParticleSystem.CollisionModule particlesCollision = particle.collision;
		// Only the collision and sub-emitter modules are switched and emission is left alone, so
		// drops keep falling and state only decides whether they collide and spawn their
		// sub-emitters.
		particlesCollision.enabled = state;
		ParticleSystem.SubEmittersModule particlesSubEmit = particle.subEmitters;
		particlesSubEmit.enabled = state;

		//		Collider de la lluvia
		if(colliderLluvia != null){
			colliderLluvia.SetActive(state);
		}

		//		Extra colliders
		foreach(GameObject extraCollider in extraColliders){
			// Unlike colliderLluvia, every entry here must be assigned, because the loop has no
			// null check.
			extraCollider.SetActive(state);
		}
	}

	//		Activo la lluvia
	public void LluviaOn(){
		SetRain(true);
	}
	//		Desactiva la lluvia
	public void LluviaOff(){
		SetRain(false);
	}
}

/* Stand-in of the Unity engine: ParticleSystem with its Particle and the collision, sub-emitter and
 * emission modules (views that read and write the system's own values), and the legacy ParticleEmitter.
 * Nothing is emitted or simulated: a system keeps its settings, a playing flag set by Play and cleared by
 * Stop or Simulate, its simulated time, and the particles last given to SetParticles. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public float remainingLifetime { get; set; }
		}

		public struct CollisionModule
		{
			ParticleSystem ps;
			internal CollisionModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get { return ps.collisionOn; } set { ps.collisionOn = value; } }
		}

		public struct SubEmittersModule
		{
			ParticleSystem ps;
			internal SubEmittersModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get { return ps.subEmittersOn; } set { ps.subEmittersOn = value; } }
		}

		public struct EmissionModule
		{
			ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get { return ps.enableEmission; } set { ps.enableEmission = value; } }
		}

		bool collisionOn, subEmittersOn;
		[NonSerialized] bool playing;
		[NonSerialized] List<Particle> alive;

		public CollisionModule collision { get { return new CollisionModule(this); } }
		public SubEmittersModule subEmitters { get { return new SubEmittersModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public bool enableEmission { get; set; } = true;
		public float emissionRate { get; set; } = 10f;
		public float duration { get; set; } = 5f;
		public int maxParticles { get; set; } = 1000;
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		[NonSerialized] float simulated;
		public float time { get { return simulated; } set { simulated = value; } }
		public bool isPlaying { get { return playing; } }

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem p in Systems(withChildren))
				p.playing = true;
		}

		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem p in Systems(withChildren))
				p.playing = false;
		}

		public void Clear(bool withChildren = true)
		{
			foreach (ParticleSystem p in Systems(withChildren))
				p.alive = null;
		}

		/// <summary>Moves the simulated time on by t (from 0 on restart) and leaves the system paused, as in Unity.</summary>
		public void Simulate(float t, bool withChildren = true, bool restart = true)
		{
			foreach (ParticleSystem p in Systems(withChildren)) {
				p.simulated = restart ? t : p.simulated + t;
				p.playing = false;
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int n = alive == null ? 0 : Math.Min(alive.Count, particles.Length);
			for (int i = 0; i < n; i++)
				particles[i] = alive[i];
			return n;
		}

		/// <summary>Keeps the first size particles, less those whose remaining lifetime is over.</summary>
		public void SetParticles(Particle[] particles, int size)
		{
			alive = new List<Particle>();
			for (int i = 0; i < size && i < particles.Length; i++)
				if (particles[i].remainingLifetime > 0f)
					alive.Add(particles[i]);
		}
	}

	public class ParticleEmitter : Component
	{
		public bool emit { get; set; } = true;
	}
}

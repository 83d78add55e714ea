// Stand-in for Unity's ParticleSystem (UnityEngine): playing state, timing and a particle list (emitted, aged and emptied as time passes); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>
        /// Here a particle holds only a position and a remaining lifetime. Unity's Particle also
        /// carries velocity, size, colour and rotation, so startSize and startColor never reach a
        /// particle in this stub.
        /// </summary>
        public struct Particle
        {
            public Vector3 position;
            public float remainingLifetime;
        }

        public float duration = 5f, startLifetime = 5f, startSize = 1f, emissionRate = 10f;
        public Color startColor = Color.white;
        public int maxParticles = 1000;
        public bool loop = true, playOnAwake = true, enableEmission = true;
        [SerializeField] List<Particle> particles = new List<Particle>();
        bool playing, paused;
        float elapsed, lastSeen = float.NaN, emitCarry;

        void Awake() { if (playOnAwake) Play(false); }

        // Brings the system up to Time.time: ages particles, drops dead ones, emits at emissionRate while playing.
        void Advance() => Advance(float.IsNaN(lastSeen) ? 0f : Time.time - lastSeen);
        void Advance(float dt)
        {
            lastSeen = Time.time;
            if (dt <= 0f) return;
            if (playing && !paused)
            {
                bool emitting = loop || elapsed < duration;
                elapsed += dt;
                if (emitting && enableEmission) { emitCarry += emissionRate * dt; int n = (int)emitCarry; emitCarry -= n; Spawn(n); }
            }
            if (paused) return;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) particles.RemoveAt(i); else particles[i] = p;
            }
        }
        void Spawn(int count)
        {
            // New particles stay at the system's position for their whole life because nothing
            // gives them a velocity, whereas in Unity they leave at startSpeed.
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
                particles.Add(new Particle { position = transform.position, remainingLifetime = startLifetime });
        }
        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public bool isPlaying { get { Advance(); return playing && !paused && (loop || elapsed < duration || particles.Count > 0); } }
        public int particleCount { get { Advance(); return particles.Count; } }
        public float time
        {
            get { Advance(); return loop && duration > 0f ? elapsed % duration : Math.Min(elapsed, duration); }
            set { Advance(); elapsed = value; }
        }

        public void Play(bool withChildren = true)
        {
            foreach (var s in Systems(withChildren))
            {
                s.Advance();
                if (!s.playing || !s.isPlaying) { s.elapsed = 0f; s.emitCarry = 0f; }
                s.playing = true; s.paused = false;
            }
        }
        public void Stop(bool withChildren = true) { foreach (var s in Systems(withChildren)) { s.Advance(); s.playing = false; s.paused = false; } }
        public void Clear(bool withChildren = true) { foreach (var s in Systems(withChildren)) { s.Advance(); s.particles.Clear(); } }
        public void Emit(int count) { Advance(); Spawn(count); }
        // Fast-forwards by t seconds and leaves the system paused, as Unity does.
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (var s in Systems(withChildren))
            {
                s.Advance();
                if (restart) { s.particles.Clear(); s.elapsed = 0f; s.emitCarry = 0f; }
                s.playing = true; s.paused = false;
                s.Advance(t);
                s.lastSeen = Time.time;
                s.paused = true;
            }
        }
        public int GetParticles(Particle[] output)
        {
            Advance();
            int n = Math.Min(output.Length, particles.Count);
            particles.CopyTo(0, output, 0, n);
            return n;
        }
        public void SetParticles(Particle[] input, int size)
        {
            Advance();
            particles.Clear();
            for (int i = 0; i < size && i < input.Length; i++) if (input[i].remainingLifetime > 0f) particles.Add(input[i]);
        }
    }
}

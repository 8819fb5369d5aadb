// Stands in for Unity 4's Shuriken ParticleSystem: emission and particle lifetimes on the game clock (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>
        /// A particle carries only position, velocity and remaining lifetime here; Unity's particle
        /// also carries size, rotation, color and more.
        /// </summary>
        public struct Particle
        {
            public Vector3 position, velocity;
            public float lifetime;
        }

        public bool enableEmission = true, loop = true;
        public float emissionRate = 10f, duration = 5f, startLifetime = 5f, startSpeed = 5f;
        public int maxParticles = 1000;
        private List<Particle> _particles = new List<Particle>();
        private bool _playing = true; // play on awake
        private float _elapsed, _debt, _last;
        private int _clock; // instance id the clock was started for (a clone starts its own)
        public ParticleSystem() { _last = Time.time; _clock = GetInstanceID(); }

        /// <summary>Catches the system up with the game clock: ages, moves and emits particles.</summary>
        private void Simulate()
        {
            float now = Time.time;
            if (_clock != GetInstanceID()) { _clock = GetInstanceID(); _last = now; }
            float dt = now - _last;
            _last = now;
            if (dt <= 0f) return;
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                Particle p = _particles[i];
                p.lifetime -= dt; p.position += p.velocity * dt;
                if (p.lifetime <= 0f) _particles.RemoveAt(i); else _particles[i] = p;
            }
            if (!_playing) return;
            float active = loop ? dt : Mathf.Clamp(duration - _elapsed, 0f, dt);
            _elapsed += dt;
            if (enableEmission && active > 0f)
            {
                _debt += emissionRate * active;
                int n = (int)_debt; _debt -= n;
                Add(n);
            }
            if (!loop && _elapsed >= duration && _particles.Count == 0) _playing = false;
        }

        private void Add(int count)
        {
            // Each new particle starts at the emitter's position and moves straight along its
            // forward axis with no spread, whereas Unity's default cone shape scatters the start
            // directions.
            for (int i = 0; i < count && _particles.Count < maxParticles; i++)
                _particles.Add(new Particle { position = transform.position, velocity = transform.forward * startSpeed, lifetime = startLifetime });
        }

        public void Emit(int count) { Simulate(); Add(count); }
        public void Play() { Simulate(); if (!_playing || (!loop && _elapsed >= duration)) _elapsed = 0f; _playing = true; }
        public void Stop() { Simulate(); _playing = false; }
        public int particleCount { get { Simulate(); return _particles.Count; } }

        public int GetParticles(Particle[] particles)
        {
            Simulate();
            int n = Mathf.Min(particles.Length, _particles.Count);
            for (int i = 0; i < n; i++) particles[i] = _particles[i];
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            Simulate();
            _particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) _particles.Add(particles[i]);
        }
    }
}

// Stand-in for Unity's particle system (ParticleSystem and its modules): settings are held, emitted particles
// exist at the emitter's position and live for their start lifetime in game time; nothing moves or draws.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each system keeps its own clock. Every public call that reads or changes particles first
    /// runs Tick, which moves that clock on from Time.time. So particles do not age while paused,
    /// and expired ones drop out at the next query. The module structs only read and write fields
    /// on the system itself.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct Particle
        {
            public Vector3 position;
            public float startLifetime;
            public float remainingLifetime;
        }

        // Each module is a view on its system: setting a property writes to the system.
        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
            public MinMaxCurve startRotationY { get { return system.startRotationY; } set { system.startRotationY = value; } }
            public MinMaxCurve startRotationZ { get { return system.startRotationZ; } set { system.startRotationZ = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve rateOverTime { get { return system.rateOverTime; } set { system.rateOverTime = value; } }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }
            public Vector3 rotation { get { return system.shapeRotation; } set { system.shapeRotation = value; } }
        }

        public struct SubEmittersModule
        {
            private readonly ParticleSystem system;
            internal SubEmittersModule(ParticleSystem system) { this.system = system; }

            public ParticleSystem GetSubEmitterSystem(int index)
            {
                return index >= 0 && index < system.subEmitterSystems.Count ? system.subEmitterSystems[index] : null;
            }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            private readonly ParticleSystem system;
            internal LimitVelocityOverLifetimeModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve drag { get { return system.limitDrag; } set { system.limitDrag = value; } }
        }

        public struct CollisionModule
        {
            private readonly ParticleSystem system;
            internal CollisionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get { return system.collisionEnabled; } set { system.collisionEnabled = value; } }
            public LayerMask collidesWith { get { return system.collidesWith; } set { system.collidesWith = value; } }
        }

        private struct Live
        {
            internal Vector3 position;
            internal float born, lifetime;
        }

        internal MinMaxCurve startLifetime = 5f;
        internal MinMaxCurve startRotationY, startRotationZ;
        internal MinMaxCurve rateOverTime = 10f;
        internal Vector3 shapeRotation;
        internal MinMaxCurve limitDrag;
        internal bool collisionEnabled;
        internal LayerMask collidesWith = -1;
        // Sub-emitters are set up by whoever builds the system (the host).
        internal List<ParticleSystem> subEmitterSystems = new List<ParticleSystem>();

        public uint randomSeed;
        private bool playing, paused;
        private float simTime, stamp;
        private List<Live> alive = new List<Live>();

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public SubEmittersModule subEmitters { get { return new SubEmittersModule(this); } }
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime { get { return new LimitVelocityOverLifetimeModule(this); } }
        public CollisionModule collision { get { return new CollisionModule(this); } }

        public bool isPlaying { get { return playing && !paused; } }
        public bool isPaused { get { return paused; } }
        public bool isEmitting { get { return playing && !paused; } }

        // Simulation time runs with game time except while paused; expired particles are dropped.
        private void Tick()
        {
            float now = Time.time;
            if (!paused) simTime += now - stamp;
            stamp = now;
            alive.RemoveAll(p => simTime - p.born >= p.lifetime);
        }

        public int particleCount { get { Tick(); return alive.Count; } }

        private IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        public void Play() { Play(true); }
        /// <summary>
        /// Playing never spawns particles here; only Emit adds them. Unity, by contrast, keeps
        /// emitting at rateOverTime while the system plays.
        /// </summary>
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren)) { ps.Tick(); ps.playing = true; ps.paused = false; }
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren)) { ps.Tick(); ps.paused = true; }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.Tick();
                ps.playing = false;
                ps.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.alive.Clear();
            }
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren)) { ps.Tick(); ps.alive.Clear(); }
        }

        public void Emit(int count)
        {
            Tick();
            for (int i = 0; i < count; i++)
                alive.Add(new Live { position = transform.position, born = simTime, lifetime = startLifetime.constant });
        }

        public int GetParticles(Particle[] particles) { return GetParticles(particles, particles.Length); }
        public int GetParticles(Particle[] particles, int size)
        {
            Tick();
            int n = Mathf.Min(Mathf.Min(size, particles.Length), alive.Count);
            for (int i = 0; i < n; i++)
            {
                Live p = alive[i];
                particles[i] = new Particle { position = p.position, startLifetime = p.lifetime, remainingLifetime = p.lifetime - (simTime - p.born) };
            }
            return n;
        }
    }
}

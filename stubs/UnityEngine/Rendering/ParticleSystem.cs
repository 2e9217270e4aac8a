// Stand-in for the engine's particle systems: Play and Stop switch playing (and with it alive)
// on, for the children too unless told otherwise; no particles are simulated, so a system holds
// only the particles a script gives it.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
    }

    public sealed class ParticleSystem : Component
    {
        bool m_Playing;
        Particle[] m_Particles = new Particle[0];

        public struct Particle
        {
            public Vector3 position { get; set; }
        }

        /// <summary>
        /// Nothing in this class reads this flag. A new or cloned system is not playing until Play
        /// is called, whereas Unity starts a system with playOnAwake set when it awakes.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public float startSpeed { get; set; } = 5f;
        public ParticleSystemSimulationSpace simulationSpace { get; set; }

        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem lSystem in Systems(withChildren))
            {
                lSystem.m_Playing = true;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem lSystem in Systems(withChildren))
            {
                lSystem.m_Playing = false;
            }
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem lSystem in Systems(withChildren))
            {
                if (lSystem.m_Playing)
                {
                    return true;
                }
            }
            return false;
        }

        ParticleSystem[] Systems(bool lWithChildren)
        {
            return lWithChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public int GetParticles(Particle[] particles)
        {
            int lCount = Mathf.Min(particles.Length, m_Particles.Length);
            System.Array.Copy(m_Particles, particles, lCount);
            return lCount;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles = new Particle[size];
            System.Array.Copy(particles, m_Particles, size);
        }

        internal override void AfterClone()
        {
            m_Playing = false;
        }
    }
}

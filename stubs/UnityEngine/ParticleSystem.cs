// Stand-in for the Unity engine (UnityEngine.ParticleSystem): play state and module values only, no particles.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant, constantMin, constantMax;
            public MinMaxCurve(float constant) { this.constant = constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Color color, colorMin, colorMax;
            public MinMaxGradient(Color color) { this.color = colorMin = colorMax = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        // the modules are views on the system, as in the engine: setting a copy's value changes the system
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public bool playOnAwake { get { return ps.playOnAwake; } set { ps.playOnAwake = value; } }
            public MinMaxCurve startSize { get { return ps.startSize; } set { ps.startSize = value; } }
            public MinMaxCurve startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
            public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value; } }
            public float simulationSpeed { get { return ps.simulationSpeed; } set { ps.simulationSpeed = value; } }
            public int maxParticles { get { return ps.maxParticles; } set { ps.maxParticles = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return ps.rateOverTime; } set { ps.rateOverTime = value; } }
        }

        float duration = 5f, simulationSpeed = 1f;
        bool loop = true, playOnAwake = true, emissionEnabled = true;
        int maxParticles = 1000;
        MinMaxCurve startSize = 1f, startLifetime = 5f, startSpeed = 5f, rateOverTime = 10f;
        MinMaxGradient startColor = Color.white;
        bool playing, paused;
        float playStart;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        /// <summary>
        /// In this stub a non-looping system stops counting as playing once duration has passed
        /// since Play. Unity keeps it playing until its last particle has died.
        /// </summary>
        public bool isPlaying { get { return playing && !paused && (loop || Time.time - playStart < duration); } }
        public bool isPaused { get { return paused; } }
        public bool isStopped { get { return !playing; } }
        public bool isEmitting { get { return isPlaying && emissionEnabled; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { ForEach(withChildren, p => { if (!p.playing || !p.isPlaying) p.playStart = Time.time; p.playing = true; p.paused = false; }); }
        public void Stop() { Stop(true); }
        /// <summary>
        /// In this stub stopBehavior is ignored and only the play and pause flags are cleared. In
        /// Unity, StopEmittingAndClear also removes the particles that are alive.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { ForEach(withChildren, p => { p.playing = false; p.paused = false; }); }
        public void Pause(bool withChildren = true) { ForEach(withChildren, p => p.paused = true); }
        /// <summary>
        /// In this stub Clear and Emit do nothing, since it keeps no particles. In Unity they
        /// remove live particles and emit count new ones.
        /// </summary>
        public void Clear(bool withChildren = true) { }
        public void Emit(int count) { }

        void ForEach(bool withChildren, System.Action<ParticleSystem> act)
        {
            if (!withChildren) { act(this); return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) act(p);
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}

// Stand-in for Unity's camera, renderers, lights, animator, particles and audio. Only the camera's
// view math is computed; the rest keeps the state that was set, for a host to read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        /// <summary>The enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return Engine.FindAll<Camera>().FirstOrDefault(c => c.isEnabled && c.tag == "MainCamera"); }
        }

        /// <summary>Orthographic view: 0..1 across the view, z is the depth from the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            return new Vector3(d.x / (2f * orthographicSize * aspect) + 0.5f, d.y / (2f * orthographicSize) + 0.5f, d.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class SpriteMask : Renderer
    {
    }

    /// <summary>Blank art: a host makes one with new Sprite().</summary>
    public class Sprite : Object
    {
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
    }

    /// <summary>Blank: a host makes one with new RuntimeAnimatorController().</summary>
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public bool IsName(string name)
        {
            return state == name;
        }
    }

    /// <summary>No clips run: parameters keep what was set, and triggers stay set until reset.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private readonly HashSet<string> triggers = new HashSet<string>();
        private string state = "";

        public RuntimeAnimatorController runtimeAnimatorController;

        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }

        /// <summary>Host only: whether the trigger is set.</summary>
        public bool GetTrigger(string name) { return triggers.Contains(name); }

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && (bool)v; }
        public float GetFloat(string name) { return parameters.TryGetValue(name, out object v) ? (float)v : 0f; }
        public int GetInteger(string name) { return parameters.TryGetValue(name, out object v) ? (int)v : 0; }

        /// <summary>Host only in effect: sets the current state that GetCurrentAnimatorStateInfo reports.</summary>
        public void Play(string stateName) { state = stateName; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { state = state };
        }
    }

    public class ParticleSystem : Component
    {
        [Serializable]
        public class MainModule
        {
            public float duration = 5f;
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
        }

        public struct MinMaxCurve
        {
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                constantMax = constant;
            }
        }

        public MainModule main = new MainModule();

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class AudioClip : Object
    {
    }

    public enum AudioRolloffMode
    {
        Logarithmic
    }

    public enum AudioReverbPreset
    {
        Hallway
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;

        /// <summary>Host only: each PlayOneShot with its volume scale, in order.</summary>
        public readonly List<(AudioClip clip, float volumeScale)> oneShots = new List<(AudioClip, float)>();

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            oneShots.Add((clip, volumeScale));
        }
    }

    public class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset;
        public float dryLevel;
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>Stand-in for URP's 2D light: state only.</summary>
    public class Light2D : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float pointLightOuterRadius = 1f;
    }
}

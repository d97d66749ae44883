// Stand-in for the Unity engine's animation, audio and trail components (UnityEngine). They
// record what they are told; nothing plays or draws. No state machine runs: whoever plays the
// engine's part calls a state behaviour's OnStateEnter and OnStateExit.
using System;
using System.Collections.Generic;

namespace UnityEngine;
public class Animator : Behaviour {
    public float speed = 1;
    public Avatar avatar;
    public bool applyRootMotion;
    public List<StateMachineBehaviour> Behaviours = new List<StateMachineBehaviour>();
    [NonSerialized] private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

    public void SetBool(string name, bool value) => parameters[name] = value;
    public bool GetBool(string name) => parameters.TryGetValue(name, out object value) && (bool)value;
    /// <summary>
    /// A trigger here stays true until ResetTrigger is called; in Unity, a transition that uses a
    /// trigger resets it.
    /// </summary>
    public void SetTrigger(string name) => parameters[name] = true;
    public void ResetTrigger(string name) => parameters[name] = false;
    public float GetFloat(string name) => parameters.TryGetValue(name, out object value) ? (float)value : 0;
    // Layer weights blend poses, and nothing is posed.
    public void SetLayerWeight(int layerIndex, float weight) { }

    public void SetFloat(string name, float value, float dampTime, float deltaTime) {
        float current = GetFloat(name);
        parameters[name] = current + (value - current) * Math.Min(deltaTime / dampTime, 1);
    }

    public T GetBehaviour<T>() where T : StateMachineBehaviour => (T)Behaviours.Find(behaviour => behaviour is T);
}

public class Avatar : Object { }

public class StateMachineBehaviour : Object {
    public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
}

public struct AnimatorStateInfo {
    private readonly string tag;
    public AnimatorStateInfo(string tag) { this.tag = tag; }
    public bool IsTag(string tag) => this.tag == tag;
}

public class TrailRenderer : Component {
    public float time;
    public void Clear() { }
}

public class AudioSource : Behaviour {
    public Audio.AudioMixerGroup outputAudioMixerGroup;
    public float pitch = 1, volume = 1, spatialBlend;
    public AudioClip clip;
    public bool isPlaying { get; private set; }
    /// <summary>
    /// isPlaying never turns false again in this stub; in Unity it does once the clip ends.
    /// </summary>
    public void Play() => isPlaying = true;
}

public class AudioClip : Object {
    public float length { get; private set; }

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new AudioClip { name = name, length = (float)lengthSamples / frequency };
}

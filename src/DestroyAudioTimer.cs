/*
 * Plays one clip on this object's AudioSource through a shared mixer group, then returns the
 * object to the pool once the clip ends. StartTimer plays it in 3D and StartTimerStereo in 2D, and
 * both hand off to DestroyTimer for the wait and release.
 */
using System.Collections;
using UnityEngine;

public class DestroyAudioTimer : MonoBehaviour {
    private AudioSource _audioSource;
    private void Awake() {
        _audioSource = GetComponent<AudioSource>();
    }

    public void IgnoreTimeScale() {
        _audioSource.outputAudioMixerGroup = GameManager.Instance.Audio.UntimedEffectsAudioMixer;
    }

    public void StartTimer(AudioClip clip, bool randomPitch=false) {
        _audioSource.outputAudioMixerGroup = GameManager.Instance.Audio.TimedEffectsAudioMixer;
        if(randomPitch) {
            _audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.0f);
        } else {
            _audioSource.pitch = 1.0f;
        }
        _audioSource.volume = 1.0f;
        _audioSource.clip = clip;
        // A spatial blend of 1 makes the clip fully 3D, heard from this object's position.
        _audioSource.spatialBlend = 1.0f;
        _audioSource.Play();
        StartCoroutine(DestroyTimer());
    }

    public void StartTimerStereo(AudioClip clip, bool ignoreTimeScale = false) {
        _audioSource.outputAudioMixerGroup = GameManager.Instance.Audio.TimedEffectsAudioMixer;
        if(ignoreTimeScale) {
            // This overrides the timed mixer group set just above, and this branch also picks a
            // pitch between 0.9 and 1.0.
            IgnoreTimeScale();
            _audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.0f);
        } else {
            _audioSource.pitch = 1.0f;
        }
        _audioSource.volume = 1.0f;
        _audioSource.clip = clip;
        _audioSource.spatialBlend = 0f;
        _audioSource.Play();
        StartCoroutine(DestroyTimer());
    }



    private IEnumerator DestroyTimer() {
        // WaitForSeconds counts scaled time, so the wait grows longer when the time scale is below
        // 1.
        yield return new WaitForSeconds(_audioSource.clip.length);
        _audioSource.volume = 0.0f;
        yield return new WaitForSeconds(0.01f);
        PoolingSystem.DestroyAPS(gameObject);
    }

}

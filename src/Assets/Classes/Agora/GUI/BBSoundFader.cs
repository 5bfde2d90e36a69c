/*
 * Fades an AudioSource's volume toward a target over time, starting playback near silence when the
 * source is idle. The fadeIn, fadeToLow and fadeInToVolume entry points all funnel into crossfade,
 * which interpolates from the current volume. fadeToValue also rewrites the shared playVolume and
 * lowVolume targets that later fadeIn and fadeToLow calls read.
 */
using UnityEngine;

public class BBSoundFader : MonoBehaviour {

    public AudioSource source;
    public float playVolume = 0.65F;
    public float lowVolume = 0.65F;

    // Use this for initialization
    void Start () {
        // Replaces whatever was assigned in the inspector with the AudioSource on this GameObject,
        // which every method then relies on.
        source = GetComponent <AudioSource> ();
    }

    public void fadeIn(float fadeTime = 1.0f, float startTime = 0.0f) {
        if ( ! alreadyPlaying()) {
            // An idle source restarts at startTime from near silence, so the fade rises from about
            // zero rather than from a leftover volume.
            source.volume = 0.001f;
            source.time = startTime;
            source.Play();
        }

        if (source.volume == playVolume) {
            return;
        }
        crossfade(playVolume, fadeTime);
    }

    public void fadeInToVolume(float fadeTime = 1.0f, float startTime = 0.0f, float volume = 0.65f) {
        if ( ! alreadyPlaying()) {
            source.volume = 0.001f;
            source.time = startTime;
            source.Play();
        }       
        
        if (source.volume == volume) {
            return;
        }
        crossfade(volume, fadeTime);
    }

    public void fadeToValue(float value, bool forcePlay = false, float fadeTime = 1.0f, float startTime = 0.0f) {
        if (value == 0) {
            source.Stop();
            playVolume = 0f;
            lowVolume = 0f;
            return;
        }
        if (! alreadyPlaying()) {
            playVolume = value;
            // The low level is a third of the play level, e.g. 0.9 gives 0.3; when idle and
            // forcePlay is false the targets change but nothing plays.
            lowVolume = playVolume / 3f;
            if (forcePlay) {                
                source.volume = 0.001f;
                source.time = startTime;
                source.Play();
                
                crossfade(playVolume, fadeTime);
            }
        }
        else {
            playVolume = value;
            lowVolume = playVolume / 3f;
            crossfade(playVolume, fadeTime);
        }
    }

    public void fadeToLow(float fadeTime = 1.0f, float startTime = 0.0f) {
        if ( ! alreadyPlaying()) {
            source.volume = 0.001f;
            source.time = startTime;
            source.Play();
        }
        
        if (source.volume == lowVolume) {
            return;
        }
        crossfade(lowVolume, fadeTime);
    }

    public bool alreadyPlaying() {
        return source.isPlaying;
    }

    public void fadeOut(float fadeTime = 1.0f) {
        crossfade(0f, fadeTime);
    }

    public void crossfade(float finalVolume, float fadeTime) {
        float startVolume = source.volume;
        StopAllCoroutines();
        BBAnimationHelper.lerpMe(this, fadeTime, delegate(float normalTime) {
            // Linear blend from the volume captured at call time, e.g. from 0.2 toward 0.65 at
            // normalTime 0.5 gives 0.425.
            source.volume = startVolume + (finalVolume - startVolume) * normalTime;
        }, delegate() {
            // Only a fade to zero stops playback and clears the clip, so a later fade-in plays
            // nothing until a clip is set again.
            if (finalVolume == 0f) {
                source.Stop();
                source.clip = null;
            }
        });
    }
}

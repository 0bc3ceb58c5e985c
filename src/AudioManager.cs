using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays sound effects on pooled AudioSources, one GameObject "Audio clip" each. Clips are loaded
/// from Resources/Audio/group/clip; a missing clip gets a silent placeholder of one second, named
/// after it, so the source still plays and stops like a real one.
/// </summary>
public static class AudioManager
{
    private const int PLACEHOLDERFREQUENCY = 44100;

    private static GameObject root;
    private static List<AudioSource> sources = new List<AudioSource>();
    // Sources handed out by Allocate: kept off the pool until their owner has played them.
    private static HashSet<AudioSource> reserved = new HashSet<AudioSource>();
    private static Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    /// <summary>
    /// Plays clip from group. pitchShift is added to the normal pitch of 1. Without overlap, a
    /// clip that is still sounding is restarted on its own source instead of being layered; with
    /// overlap (rapid fire) every call gets a source of its own. A parent makes the sound follow
    /// that transform.
    /// </summary>
    public static AudioSource Play(string clip, string group, bool loop = false, float volume = 1f, float pitchShift = 0f, bool overlap = false, Transform parent = null)
    {
        AudioSource source = GetSource(clip, group, overlap, parent);
        source.loop = loop;
        source.volume = volume;
        source.pitch = 1f + pitchShift;
        source.Play();
        return source;
    }

    /// <summary>
    /// Plays clip on the given source, which sits on the object making the sound. Without a source
    /// a pooled one is used.
    /// </summary>
    public static AudioSource Play3DAudio(string clip, string group, AudioSource source, bool loop, float volume)
    {
        if (source == null)
        {
            return Play(clip, group, loop, volume);
        }

        source.clip = GetClip(clip, group);
        source.loop = loop;
        source.volume = volume;
        source.Play();
        return source;
    }

    /// <summary>
    /// Prepares a pooled source with clip for the caller to play later. It is not handed to anyone
    /// else before it has played and stopped.
    /// </summary>
    public static AudioSource Allocate(string clip, string group, bool loop)
    {
        AudioSource source = GetSource(clip, group, true, null);
        source.loop = loop;
        source.volume = 1f;
        source.pitch = 1f;
        reserved.Add(source);
        return source;
    }

    private static AudioSource GetSource(string clip, string group, bool overlap, Transform parent)
    {
        AudioClip audioClip = GetClip(clip, group);
        AudioSource source = null;

        for (int i = sources.Count - 1; i >= 0; i--)
        {
            AudioSource pooled = sources[i];
            if (pooled == null)
            {
                // Destroyed with the object it followed.
                reserved.Remove(pooled);
                sources.RemoveAt(i);
                continue;
            }

            if (reserved.Contains(pooled))
            {
                if (!pooled.isPlaying)
                {
                    continue;
                }
                reserved.Remove(pooled);
            }

            if (pooled.isPlaying)
            {
                if (!overlap && !pooled.loop && pooled.clip == audioClip)
                {
                    source = pooled;
                    break;
                }
                continue;
            }

            // A free source that already holds the clip is preferred.
            if (source == null || pooled.clip == audioClip)
            {
                source = pooled;
            }
        }

        if (source == null)
        {
            source = new GameObject("Audio " + clip).AddComponent<AudioSource>();
            sources.Add(source);
        }

        if (root == null)
        {
            root = new GameObject("AudioManager");
        }

        source.gameObject.name = "Audio " + clip;
        source.clip = audioClip;
        source.transform.SetParent(parent != null ? parent : root.transform, false);
        source.transform.localPosition = Vector3.zero;
        return source;
    }

    private static AudioClip GetClip(string clip, string group)
    {
        string path = "Audio/" + group + "/" + clip;
        AudioClip audioClip;
        if (!clips.TryGetValue(path, out audioClip) || audioClip == null)
        {
            audioClip = Resources.Load<AudioClip>(path);
            if (audioClip == null)
            {
                audioClip = AudioClip.Create(clip, PLACEHOLDERFREQUENCY, 1, PLACEHOLDERFREQUENCY, false);
            }
            clips[path] = audioClip;
        }
        return audioClip;
    }
}

using UnityEngine;

/// <summary>
/// A boost pad (layer 14). The ship plays its sound when it drives over it.
/// </summary>
public class Boost : MonoBehaviour
{
    public string boostClip = "Boost";
    public float volume = 0.7f;

    public void PlayBoostAudio()
    {
        AudioManager.Play(boostClip, SOUND.SFX_BATTLE, false, volume);
    }
}

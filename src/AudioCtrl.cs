using UnityEngine;

/// <summary>
/// Plays the game's sound effects; the scene assigns the source and the clips.
/// </summary>
public class AudioCtrl : MonoBehaviour
{
    private static AudioCtrl _instance;

    public AudioSource audioSource;
    public AudioClip winClip;
    public AudioClip appleLevelupClip;

    public static AudioCtrl GetInstance()
    {
        return _instance;
    }

    private void Awake()
    {
        _instance = this;
    }

    public void PlayWinAudio()
    {
        audioSource.PlayOneShot(winClip);
    }

    public void PlayAppleLevelupAudio()
    {
        audioSource.PlayOneShot(appleLevelupClip);
    }
}

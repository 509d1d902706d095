/*
 * Plays clips through a pool of 20 AudioSources added to this object in Awake. Play takes the
 * first source not playing, and when all 20 are busy the clip is dropped without a sound.
 */
using UnityEngine;


public class SoundManager : MonoBehaviour
{
    // 組み込んだAudioSource
    private AudioSource[] audioSourceList = new AudioSource[20];

    void Awake()
    {
        // 組み込み
        for (int i = 0; i < audioSourceList.Length; i++)
        {
            audioSourceList[i] = gameObject.AddComponent<AudioSource>();
        }
    }

    private AudioSource GetUnusedAudioSource()
    {
        for (int i = 0 ; i < audioSourceList.Length ; i++)
        {
            if (!audioSourceList[i].isPlaying)
            {
                return audioSourceList[i];
            }
        }
        return null;
    }

    public void Play(AudioClip clip)
    {
        AudioSource audioSource = GetUnusedAudioSource();

        if(audioSource == null)
        {
            return;
        }

        audioSource.clip = clip;
        audioSource.Play();
    }
}

/*
 * Plays question media on one AudioSource and short effect sounds on another. StopCMD runs only on
 * the server and sends StopRPC to the clients, each of which stops its media source and any
 * pending timed stop.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class AudioHandler : NetworkBehaviour
{
    [SerializeField] private AudioSource mediaSource;
    [SerializeField] private AudioSource soundSource;

    [SerializeField] private AudioClip buzzerSound;
    [SerializeField] private AudioClip correctSound;
    [SerializeField] private AudioClip inCorrectSound;

    [Server]
    public void StopCMD()
    {
        StopRPC();
    }

    [ClientRpc]
    public void StopRPC()
    {
        Stop();
    }

    public void Stop()
    {
        mediaSource.Stop();
        StopAllCoroutines();
    }

    /// <summary>
    /// A negative _length plays the whole clip, while 5 plays it for 5 seconds. Stop runs first, so
    /// a coroutine left from an earlier timed clip cannot cut the new one short.
    /// </summary>
    public void PlayMedia(AudioClip _media, float _length)
    {
        Stop();

        if (_length < 0)
            mediaSource.PlayOneShot(_media);
        else
            StartCoroutine(PlayMediaFor(_media, _length));
    }

    IEnumerator PlayMediaFor(AudioClip _media, float _length)
    {
        mediaSource.PlayOneShot(_media);

        yield return new WaitForSeconds(_length);

        mediaSource.Stop();
    }

    public void PlayBuzzerSound()
    {
        soundSource.PlayOneShot(buzzerSound);
    }

    public void PlayCorrectSound()
    {
        soundSource.PlayOneShot(correctSound);
    }
    public void PlayIncorrectSound()
    {
        soundSource.PlayOneShot(inCorrectSound);
    }
}

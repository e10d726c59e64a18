/*
 * Service locator for Audio: AudioController registers itself through Provide, and GetAudio falls
 * back to a shared NullAudioController while nothing, or null, has been provided.
 */
using UnityEngine;

public class AudioLocator
{
    private static Audio SERVICE;
    private static NullAudioController NULLSERVICE = new NullAudioController();

    public static Audio GetAudio()
    {
        return SERVICE ?? NULLSERVICE;
    }

    public static void Provide(Audio service)
    {
        if (service != null)
        {
            SERVICE = service;
        }
        else
        {
            DebugController.LogWarning("Audio-Service not set, returning NULL-Service!");
            DebugController.LogWarning("Make sure the AudioController-Prefab has been added to the scene!");
            SERVICE = NULLSERVICE;
        }
        
    }
}

/*
 * Holds a buff type, value, end time and duration; IsExpired compares EndTime with
 * Helpers.GetPhotonServerTime.
 */
using UnityEngine;
using System;

public class TempBuff  {
    public BuffEffect.BuffEffectType Type;
    public float BuffValue;
    public float EndTime;
    public int Duration;

    public bool IsExpired()
    {
        double currentSeconds = Helpers.GetPhotonServerTime();
        return currentSeconds > EndTime;
    }
}

/*
 * Tracks one running buff: its effect, its local end time and its duration in whole minutes. It is
 * stored as JSON, with the end time kept as a Unix timestamp through Helpers. Deserialize returns
 * null for an entry that has no end time or no effect. It also pulls an end time that lies too far
 * ahead back to now plus the duration. Expiry and time left both compare BuffEnd with
 * DateTime.Now.
 */
using System;
using UnityEngine;

public class ActiveBuff
{
    public BuffEffect Effect;
    public DateTime BuffEnd;
    public int ActiveTimeInMinutes;

    public bool IsExpired()
    {
        return DateTime.Now > BuffEnd;
    }

    public void ExtendEnd(float activeTimeInMinutes)
    {
        // The int cast truncates, so extending by 2.5 adds 2 to ActiveTimeInMinutes but moves
        // BuffEnd by the full 2.5 minutes.
        ActiveTimeInMinutes += (int) activeTimeInMinutes;
        BuffEnd = BuffEnd.AddMinutes(activeTimeInMinutes);
    }

    public static ActiveBuff Deserialize(JSONObject json)
    {
        var buff = new ActiveBuff();
        int buffEndTimestamp;
        // -1 is the default for a missing field, so a stored end of exactly -1 is treated the same
        // way and the entry is dropped.
        json.GetField(out buffEndTimestamp, "BuffEnd", -1);
        if (buffEndTimestamp != -1)
        {
            buff.BuffEnd = Helpers.TimeFromUnixTimestamp(buffEndTimestamp);
        }
        else
        {
            return null;
        }
        json.GetField(out buff.ActiveTimeInMinutes, "ActiveTimeInMinutes", 0);
        
        var diff = buff.BuffEnd - DateTime.Now;
        // One minute of slack is allowed. Example: with ActiveTimeInMinutes 30 and BuffEnd 45
        // minutes ahead, 45 > 31, so BuffEnd becomes now + 30.
        if (diff.TotalMinutes > buff.ActiveTimeInMinutes + 1)
        {
            // To fix a bug with wrong calculation of BuffEnd (reset to value pressure from ActiveTimeMinutes into DateTime.Now + ActiveTimeMinutes)
            DebugController.LogWarning("Duration of buff is " + (diff.TotalMinutes - buff.ActiveTimeInMinutes) + " minutes to long! - Reset end to DateTime.Now + ActiveMinutes!");
            buff.BuffEnd = DateTime.Now.AddMinutes(buff.ActiveTimeInMinutes);
        }

        var jsonEffect = json.GetField("Effect");
        if (jsonEffect)
        {
            buff.Effect = BuffEffect.Deserialize(jsonEffect);
        }
        else
        {
            return null; // discard active buff with no effect
        }

        return buff;
    }

    public JSONObject Serialize()
    {
        if (Effect == null)
        {
            return null;
        }

        JSONObject json = new JSONObject();
        json.AddField("Effect", Effect.Serialize());
        json.AddField("BuffEnd", Helpers.UnixTimestampFromDateTime(BuffEnd));
        json.AddField("ActiveTimeInMinutes", ActiveTimeInMinutes);

        return json;
    }

    public string GetTimeLeftFormated()
    {
        TimeSpan ts = GetTimeLeft();
        string timeString = ts.Days + "d " + ts.Hours + "h " + ts.Minutes + "m " + ts.Seconds + "s";

        // Formatting has a side effect: once the time left is negative, the buff is removed
        // through BuffController, which also subtracts its effect.
        if (ts.TotalSeconds < 0)
        {
            BuffController.Instance.DisableBuff(this);
        }

        return timeString;
    }

    public TimeSpan GetTimeLeft()
    {
        return BuffEnd - DateTime.Now;
    }
}

// Stand-in for PUN classic's data types (global namespace): PhotonPlayer, RoomInfo, Room, RoomOptions,
// TypedLobby, FriendInfo, AuthenticationValues, CustomAuthenticationType, DisconnectCause, PhotonTargets,
// the PunRPC attribute, PhotonMessageInfo and PhotonStream. Property changes apply locally, as PUN's
// offline mode does, and raise the PUN callbacks by name.
using System;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered,
    AllViaServer,
    AllBufferedViaServer
}

public enum DisconnectCause
{
    ExceptionOnConnect,
    SecurityExceptionOnConnect,
    TimeoutDisconnect,
    DisconnectByServer,
    DisconnectByServerLogic,
    DisconnectByServerUserLimit,
    InternalReceiveException,
    Exception,
    InvalidAuthentication,
    MaxCcuReached
}

public enum CustomAuthenticationType : byte
{
    Custom = 0,
    Steam = 1,
    Facebook = 2,
    None = byte.MaxValue
}

public class AuthenticationValues
{
    public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
    public string UserId;
    public string AuthGetParameters;

    public AuthenticationValues()
    {
    }

    public AuthenticationValues(string userId)
    {
        UserId = userId;
    }

    /// <summary>Appends key=value (URL-escaped) to the query the name server would forward to the auth provider.</summary>
    public void AddAuthParameter(string key, string value)
    {
        string separator = string.IsNullOrEmpty(AuthGetParameters) ? string.Empty : "&";
        // A null value is written as an empty string in this stub, while PUN passes it straight to
        // Uri.EscapeDataString, which throws ArgumentNullException.
        AuthGetParameters += separator + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? string.Empty);
    }

    public override string ToString()
    {
        return "AuthenticationValues " + AuthType + " UserId: " + UserId + " " + AuthGetParameters;
    }
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();

    public string Name = string.Empty;
}

public class RoomOptions
{
    public bool isVisible = true;
    public bool isOpen = true;
    public byte maxPlayers;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

/// <summary>What the friend lookup answered about one user.</summary>
public class FriendInfo
{
    public string Name { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }

    public bool IsInRoom
    {
        get { return IsOnline && !string.IsNullOrEmpty(Room); }
    }

    public override string ToString()
    {
        return Name + "\t is: " + (!IsOnline ? "offline" : IsInRoom ? "playing" : "on master");
    }
}

public class PhotonPlayer
{
    public readonly bool isLocal;

    public PhotonPlayer(bool isLocal, int actorID, string name)
    {
        this.isLocal = isLocal;
        ID = actorID;
        this.name = name;
        customProperties = new Hashtable();
    }

    public int ID { get; internal set; }

    public string name { get; set; }

    public Hashtable customProperties { get; internal set; }

    /// <summary>Merges the properties (null removes a key) and raises OnPhotonPlayerPropertiesChanged(object[] {player, props}).</summary>
    public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null || !customProperties.Matches(expectedValues))
        {
            return false;
        }

        Hashtable changed = new Hashtable();
        changed.MergeStringKeys(propertiesToSet);
        customProperties.MergeStringKeys(propertiesToSet);
        UnityEngine.EngineLoop.SendToAll("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, changed });
        return true;
    }

    /// <summary>The player with this actor number in the current room (offline: the local player).</summary>
    public static PhotonPlayer Find(int ID)
    {
        return Array.Find(PhotonNetwork.playerList, p => p.ID == ID);
    }

    public override bool Equals(object other)
    {
        PhotonPlayer player = other as PhotonPlayer;
        return player != null && player.ID == ID;
    }

    public override int GetHashCode()
    {
        return ID;
    }

    public override string ToString()
    {
        return "#" + ID.ToString("00") + " '" + name + "'";
    }

    public string ToStringFull()
    {
        return ToString() + " " + customProperties;
    }
}

public class RoomInfo
{
    protected bool openField = true;
    protected bool visibleField = true;
    protected int playerCountField;

    protected RoomInfo(string name, Hashtable properties)
    {
        this.name = name;
        customProperties = new Hashtable();
        if (properties != null)
        {
            customProperties.MergeStringKeys(properties);
        }
    }

    public string name { get; private set; }

    public Hashtable customProperties { get; private set; }

    public int maxPlayers { get; protected set; }

    public bool open
    {
        get { return openField; }
    }

    public bool visible
    {
        get { return visibleField; }
    }

    public int playerCount
    {
        get { return playerCountField; }
    }

    public string ToStringFull()
    {
        return "Room: '" + name + "' " + (visibleField ? "visible" : "hidden") + "," + (openField ? "open" : "closed") + " "
               + playerCountField + "/" + maxPlayers + " players.\ncustomProps: " + customProperties;
    }

    public override string ToString()
    {
        return "Room: '" + name + "' " + playerCountField + "/" + maxPlayers + " players";
    }
}

/// <summary>The room the client is in; offline it holds the local player only.</summary>
public class Room : RoomInfo
{
    internal Room(string name, RoomOptions options)
        : base(name, options != null ? options.customRoomProperties : null)
    {
        if (options != null)
        {
            openField = options.isOpen;
            visibleField = options.isVisible;
            maxPlayers = options.maxPlayers;
        }

        playerCountField = 1;
    }

    public new bool open
    {
        get { return openField; }
        set { openField = value; }
    }

    public new bool visible
    {
        get { return visibleField; }
        set { visibleField = value; }
    }

    /// <summary>Merges the properties (null removes a key) and raises OnPhotonCustomRoomPropertiesChanged(props).</summary>
    public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null || !customProperties.Matches(expectedValues))
        {
            return false;
        }

        Hashtable changed = new Hashtable();
        changed.MergeStringKeys(propertiesToSet);
        customProperties.MergeStringKeys(propertiesToSet);
        UnityEngine.EngineLoop.SendToAll("OnPhotonCustomRoomPropertiesChanged", changed);
        return true;
    }
}

/// <summary>Who sent a message, when (PhotonNetwork.time) and through which view.</summary>
public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;
    private readonly double time;

    public PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
    {
        this.sender = sender;
        time = timestamp;
        photonView = view;
    }

    public double timestamp
    {
        get { return time; }
    }

    public override string ToString()
    {
        return "[PhotonMessageInfo: Sender='" + sender + "' Senttime=" + time + "]";
    }
}

/// <summary>The values one OnPhotonSerializeView writes or reads, in order.</summary>
public class PhotonStream
{
    private readonly bool write;
    private readonly List<object> data;

    /// <summary>The index of the next value ReceiveNext returns.</summary>
    public int currentItem;

    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        data = incomingData != null ? new List<object>(incomingData) : new List<object>();
    }

    public bool isWriting
    {
        get { return write; }
    }

    public bool isReading
    {
        get { return !write; }
    }

    public int Count
    {
        get { return data.Count; }
    }

    public void SendNext(object obj)
    {
        if (!write)
        {
            UnityEngine.Debug.LogError("PhotonStream: SendNext() on a stream that is being read.");
            return;
        }

        data.Add(obj);
    }

    public object ReceiveNext()
    {
        // Reading past the end, such as item 2 of a two-value stream, logs an error and returns
        // null in this stub, while PUN indexes its list directly and throws. A write stream is
        // refused here, as in PUN.
        if (write || currentItem >= data.Count)
        {
            UnityEngine.Debug.LogError("PhotonStream: ReceiveNext() found no value to read (item " + currentItem + " of " + data.Count + ").");
            return null;
        }

        return data[currentItem++];
    }

    /// <summary>The values written so far (or all values of a read stream).</summary>
    public object[] ToArray()
    {
        return data.ToArray();
    }
}

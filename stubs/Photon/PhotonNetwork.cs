// Stand-in for PUN classic's PhotonNetwork and NetworkingPeer (global namespace) in PUN's offline mode.
// Photon's cloud is a game server and is not rebuilt: ConnectUsingSettings reaches no server and reports
// the failure on the next frame; offlineMode makes the client "connected" with a local room, local
// RPCs, Instantiate from Resources and PUN's callbacks sent by name to every active MonoBehaviour
// (UnityEngine.EngineLoop.SendToAll).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class NetworkingPeer : ExitGames.Client.Photon.PhotonPeer
{
}

public static class PhotonNetwork
{
    private static readonly object[] NoArguments = new object[0];
    private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    private static readonly Dictionary<int, object[]> instantiationData = new Dictionary<int, object[]>();
    private static readonly HashSet<int> allocatedViewIds = new HashSet<int>();
    private static readonly Dictionary<int, int> lastViewSubId = new Dictionary<int, int>();
    private static readonly Dictionary<string, List<MethodInfo>> methodCache = new Dictionary<string, List<MethodInfo>>();

    private static bool isOffline;
    private static bool connecting;
    private static int masterClientId;

    public static NetworkingPeer networkingPeer { get; } = new NetworkingPeer();

    /// <summary>The local player: actor number 1 while offline, -1 otherwise.</summary>
    public static PhotonPlayer player { get; } = new PhotonPlayer(true, -1, string.Empty);

    public static AuthenticationValues AuthValues { get; set; }

    /// <summary>How often per second OnPhotonSerializeView would run; offline nothing is serialized.</summary>
    public static int sendRateOnSerialize { get; set; } = 10;

    /// <summary>The answer of the last FindFriends (null before the first answer).</summary>
    public static List<FriendInfo> Friends { get; private set; }

    public static Room room { get; private set; }

    public static bool inRoom
    {
        get { return room != null; }
    }

    /// <summary>Only offline mode counts as connected: no Photon server is reachable here.</summary>
    public static bool connected
    {
        get { return isOffline; }
    }

    public static bool isMasterClient
    {
        get { return isOffline && (room == null || masterClientId == player.ID); }
    }

    /// <summary>The players of the current room as this client knows them: offline, only the local player.</summary>
    public static PhotonPlayer[] playerList
    {
        get { return new[] { player }; }
    }

    /// <summary>Seconds of the engine's clock (offline there is no server clock to follow).</summary>
    public static double time
    {
        get { return Time.realtimeSinceStartup; }
    }

    public static int ServerTimestamp
    {
        get { return (int)(time * 1000.0); }
    }

    /// <summary>Turning it on makes the client connected (actor 1) and raises OnConnectedToMaster; turning it off drops the room.</summary>
    public static bool offlineMode
    {
        get { return isOffline; }
        set
        {
            if (value == isOffline)
            {
                return;
            }

            isOffline = value;
            connecting = false;
            room = null;
            allocatedViewIds.Clear();
            player.ID = value ? 1 : -1;
            Debug.Log("PUN: offline mode " + (value ? "on" : "off"));

            if (value)
            {
                EngineLoop.SendToAll("OnConnectedToMaster");
            }
        }
    }

    public static int GetPing()
    {
        return networkingPeer.RoundTripTime;
    }

    /// <summary>Tries the Photon cloud; none is reachable, so OnFailedToConnectToPhoton and OnConnectionFail follow on the next frame.</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (isOffline)
        {
            Debug.LogWarning("PUN: ConnectUsingSettings() ignored: the client is connected in offline mode.");
            return false;
        }

        connecting = true;
        Debug.Log("PUN: connecting to the Photon cloud (game version " + gameVersion + "): no server is reachable from here.");
        PhotonHandler.Defer(() =>
        {
            if (!connecting)
            {
                return;
            }

            connecting = false;
            Debug.Log("PUN: connection failed: " + DisconnectCause.ExceptionOnConnect);
            EngineLoop.SendToAll("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
            EngineLoop.SendToAll("OnConnectionFail", DisconnectCause.ExceptionOnConnect);
        });
        return true;
    }

    /// <summary>Ends offline mode (and a pending connect) and raises OnDisconnectedFromPhoton.</summary>
    public static void Disconnect()
    {
        connecting = false;
        if (isOffline)
        {
            offlineMode = false;
            EngineLoop.SendToAll("OnDisconnectedFromPhoton");
        }
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return EnterOfflineRoom("CreateRoom", roomName, roomOptions);
    }

    public static bool JoinRoom(string roomName)
    {
        return EnterOfflineRoom("JoinRoom", roomName, null);
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return EnterOfflineRoom("JoinOrCreateRoom", roomName, roomOptions);
    }

    /// <summary>Offline there is no room to find: a local room with the expected properties is made.</summary>
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        RoomOptions options = new RoomOptions { maxPlayers = expectedMaxPlayers, customRoomProperties = expectedCustomRoomProperties };
        return EnterOfflineRoom("JoinRandomRoom", null, options);
    }

    private static bool EnterOfflineRoom(string call, string roomName, RoomOptions options)
    {
        if (!isOffline)
        {
            Debug.LogError("PUN: " + call + "() failed: not connected (no Photon server is reachable; use offline mode).");
            return false;
        }

        if (room != null)
        {
            Debug.LogError("PUN: " + call + "() failed: leave room '" + room.name + "' first.");
            return false;
        }

        room = new Room(string.IsNullOrEmpty(roomName) ? "offline room" : roomName, options);
        masterClientId = player.ID;
        Debug.Log("PUN offline: " + call + " made local room '" + room.name + "'");
        EngineLoop.SendToAll("OnCreatedRoom");
        EngineLoop.SendToAll("OnJoinedRoom");
        return true;
    }

    public static bool LeaveRoom()
    {
        if (room == null)
        {
            Debug.LogWarning("PUN: LeaveRoom() ignored: not in a room.");
            return false;
        }

        Debug.Log("PUN offline: left room '" + room.name + "'");
        room = null;
        allocatedViewIds.Clear();
        EngineLoop.SendToAll("OnLeftRoom");
        return true;
    }

    /// <summary>Offline there is no lobby, so no rooms are listed.</summary>
    public static RoomInfo[] GetRoomList()
    {
        return new RoomInfo[0];
    }

    /// <summary>No server knows the friends' status: on the next frame Friends lists them all offline and OnUpdatedFriendList is raised.</summary>
    public static bool FindFriends(string[] friendsToFind)
    {
        if (friendsToFind == null)
        {
            return false;
        }

        string[] names = (string[])friendsToFind.Clone();
        Debug.Log("PUN: friend lookup for " + names.Length + " users: no server to ask, all are reported offline.");
        PhotonHandler.Defer(() =>
        {
            Friends = new List<FriendInfo>(Array.ConvertAll(names, name => new FriendInfo { Name = name }));
            EngineLoop.SendToAll("OnUpdatedFriendList");
        });
        return true;
    }

    /// <summary>Makes a player of the room the master client; OnMasterClientSwitched follows when it changes.</summary>
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (room == null || masterClientPlayer == null || PhotonPlayer.Find(masterClientPlayer.ID) == null)
        {
            Debug.LogWarning("PUN: SetMasterClient(" + masterClientPlayer + ") failed: not a player of the current room.");
            return false;
        }

        if (masterClientId != masterClientPlayer.ID)
        {
            masterClientId = masterClientPlayer.ID;
            EngineLoop.SendToAll("OnMasterClientSwitched", masterClientPlayer);
        }

        return true;
    }

    public static void LoadLevel(string levelName)
    {
        SceneManager.LoadScene(levelName);
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        return Instantiate(prefabName, position, rotation, group, null);
    }

    /// <summary>Clones the prefab of that name from Resources, owned by the local player.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        return Spawn("Instantiate", prefabName, position, rotation, data, player.ID);
    }

    /// <summary>Clones the prefab of that name from Resources as a scene object (owner 0, controlled by the master client).</summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!isMasterClient)
        {
            Debug.LogError("PUN: InstantiateSceneObject(" + prefabName + ") failed: only the master client may create scene objects.");
            return null;
        }

        return Spawn("InstantiateSceneObject", prefabName, position, rotation, data, 0);
    }

    private static GameObject Spawn(string call, string prefabName, Vector3 position, Quaternion rotation, object[] data, int ownerId)
    {
        if (room == null)
        {
            Debug.LogError("PUN: " + call + "(" + prefabName + ") failed: the client is not in a room.");
            return null;
        }

        GameObject prefab = Resources.Load<GameObject>(prefabName);
        PhotonView[] templates = prefab != null ? prefab.GetComponentsInChildren<PhotonView>(true) : null;
        if (templates == null || templates.Length == 0)
        {
            Debug.LogError("PUN: " + call + "(" + prefabName + ") failed: Resources holds no prefab of that name with a PhotonView.");
            return null;
        }

        // The prefab's views carry the new ids while it is cloned, so the copy already has them in Awake.
        int[] ids = new int[templates.Length];
        int[] saved = new int[templates.Length * 3];
        for (int i = 0; i < templates.Length; i++)
        {
            ids[i] = AllocateViewID(ownerId);
            saved[3 * i] = templates[i].viewIdField;
            saved[3 * i + 1] = templates[i].ownerId;
            saved[3 * i + 2] = templates[i].instantiationId;
            templates[i].viewIdField = ids[i];
            templates[i].ownerId = ownerId;
            templates[i].instantiationId = ids[0];
        }

        instantiationData[ids[0]] = data;
        GameObject go;
        try
        {
            go = UnityEngine.Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            for (int i = 0; i < templates.Length; i++)
            {
                templates[i].viewIdField = saved[3 * i];
                templates[i].ownerId = saved[3 * i + 1];
                templates[i].instantiationId = saved[3 * i + 2];
            }
        }

        PhotonView[] copies = go.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < copies.Length && i < ids.Length; i++)
        {
            copies[i].ownerId = ownerId;
            copies[i].instantiationId = ids[0];
            copies[i].viewID = ids[i];
        }

        allocatedViewIds.ExceptWith(ids);

        PhotonMessageInfo info = new PhotonMessageInfo(player, time, copies[0]);
        foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
        {
            Call(behaviour, "OnPhotonInstantiate", NoArguments, info, false);
        }

        return go;
    }

    /// <summary>Destroys a networked GameObject (its owner or the master client may).</summary>
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null)
        {
            return;
        }

        PhotonView view = targetGo.GetComponent<PhotonView>();
        if (view == null || (!view.isMine && !isMasterClient))
        {
            Debug.LogError("PUN: Destroy(" + targetGo.name + ") failed: " + (view == null ? "it has no PhotonView." : "it is not ours to destroy."));
            return;
        }

        foreach (PhotonView child in targetGo.GetComponentsInChildren<PhotonView>(true))
        {
            UnregisterView(child);
        }

        UnityEngine.Object.Destroy(targetGo);
    }

    /// <summary>Reserves a free view id of the local player (actor * 1000 + n).</summary>
    public static int AllocateViewID()
    {
        return AllocateViewID(player.ID);
    }

    private static int AllocateViewID(int ownerId)
    {
        int subId;
        lastViewSubId.TryGetValue(ownerId, out subId);
        for (int tries = 0; tries < 999; tries++)
        {
            subId = subId % 999 + 1;
            int id = ownerId * 1000 + subId;
            if (FindView(id) == null && allocatedViewIds.Add(id))
            {
                lastViewSubId[ownerId] = subId;
                return id;
            }
        }

        throw new InvalidOperationException("PUN: all 999 view ids of actor " + ownerId + " are in use.");
    }

    public static void RPC(PhotonView view, string methodName, PhotonTargets target, bool encrypt, params object[] parameters)
    {
        bool reachesLocal = target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered
                            && (target != PhotonTargets.MasterClient || isMasterClient);
        SendRpc(view, methodName, reachesLocal, parameters);
    }

    public static void RPC(PhotonView view, string methodName, PhotonPlayer targetPlayer, bool encrypt, params object[] parameters)
    {
        SendRpc(view, methodName, player.Equals(targetPlayer), parameters);
    }

    /// <summary>Offline an RPC reaches only this client: it runs at once on every MonoBehaviour of the view's GameObject that has the [PunRPC] method.</summary>
    private static void SendRpc(PhotonView view, string methodName, bool reachesLocal, object[] parameters)
    {
        if (view == null || room == null)
        {
            Debug.LogWarning("PUN: RPC " + methodName + " dropped: " + (view == null ? "no PhotonView." : "not in a room."));
            return;
        }

        if (!reachesLocal)
        {
            return;
        }

        object[] arguments = parameters ?? NoArguments;
        PhotonMessageInfo info = new PhotonMessageInfo(player, time, view);
        bool found = false;
        foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
        {
            found |= Call(behaviour, methodName, arguments, info, true);
        }

        if (!found)
        {
            Debug.LogError("PUN: " + view + " has no [PunRPC] method " + methodName + " taking these " + arguments.Length + " arguments.");
        }
    }

    /// <summary>Calls the first method of that name (private ones and base classes' too) that takes the arguments, plus the PhotonMessageInfo where it is the last parameter.</summary>
    private static bool Call(object target, string methodName, object[] arguments, PhotonMessageInfo info, bool rpcOnly)
    {
        foreach (MethodInfo method in MethodsNamed(target.GetType(), methodName))
        {
            object[] callArguments = Bind(method.GetParameters(), arguments, info);
            if (callArguments == null || (rpcOnly && !Attribute.IsDefined(method, typeof(PunRPC), true)))
            {
                continue;
            }

            try
            {
                method.Invoke(target, callArguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }

            return true;
        }

        return false;
    }

    private static List<MethodInfo> MethodsNamed(Type type, string methodName)
    {
        string key = type.AssemblyQualifiedName + ":" + methodName;
        List<MethodInfo> found;
        if (methodCache.TryGetValue(key, out found))
        {
            return found;
        }

        found = new List<MethodInfo>();
        for (Type t = type; t != null; t = t.BaseType)
        {
            foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // An override and the method it overrides are one method: keep only the most derived.
                if (method.Name == methodName && !found.Exists(m => m.GetBaseDefinition().MethodHandle.Equals(method.GetBaseDefinition().MethodHandle)))
                {
                    found.Add(method);
                }
            }
        }

        methodCache[key] = found;
        return found;
    }

    private static object[] Bind(ParameterInfo[] parameters, object[] arguments, PhotonMessageInfo info)
    {
        int count = parameters.Length;
        bool takesInfo = count > 0 && parameters[count - 1].ParameterType == typeof(PhotonMessageInfo);
        if (takesInfo)
        {
            count--;
        }

        if (arguments.Length > count)
        {
            return null;
        }

        object[] bound = new object[parameters.Length];
        for (int i = 0; i < count; i++)
        {
            Type type = parameters[i].ParameterType;
            if (i >= arguments.Length)
            {
                if (!parameters[i].HasDefaultValue)
                {
                    return null;
                }

                bound[i] = parameters[i].DefaultValue;
            }
            else if (arguments[i] == null ? type.IsValueType && Nullable.GetUnderlyingType(type) == null : !type.IsInstanceOfType(arguments[i]))
            {
                return null;
            }
            else
            {
                bound[i] = arguments[i];
            }
        }

        if (takesInfo)
        {
            bound[count] = info;
        }

        return bound;
    }

    internal static void RegisterView(PhotonView view)
    {
        int id = view.viewIdField;
        if (id == 0)
        {
            return;
        }

        PhotonView known;
        if (views.TryGetValue(id, out known) && known != null && !ReferenceEquals(known, view))
        {
            Debug.LogWarning("PUN: viewID " + id + " was used by " + known + " and now names " + view);
        }

        views[id] = view;
    }

    internal static void UnregisterView(PhotonView view)
    {
        PhotonView known;
        if (views.TryGetValue(view.viewIdField, out known) && ReferenceEquals(known, view))
        {
            views.Remove(view.viewIdField);
        }
    }

    internal static PhotonView FindView(int viewID)
    {
        PhotonView view;
        return views.TryGetValue(viewID, out view) && view != null ? view : null;
    }

    internal static object[] GetInstantiationData(int instantiationId)
    {
        object[] data;
        return instantiationData.TryGetValue(instantiationId, out data) ? data : null;
    }

    /// <summary>Drops the instantiation data when the first view of an instantiated object goes.</summary>
    internal static void ForgetInstantiation(PhotonView view)
    {
        if (view.instantiationId != 0 && view.instantiationId == view.viewIdField)
        {
            instantiationData.Remove(view.instantiationId);
        }
    }
}

/// <summary>PUN's hidden "PhotonMono" object: runs, on the next frames, what a server would have answered later.</summary>
internal sealed class PhotonHandler : MonoBehaviour
{
    private static readonly Queue<Action> pending = new Queue<Action>();
    private static PhotonHandler instance;

    internal static void Defer(Action action)
    {
        pending.Enqueue(action);
        if (instance == null)
        {
            GameObject go = new GameObject("PhotonMono");
            instance = go.AddComponent<PhotonHandler>();
            DontDestroyOnLoad(go);
        }
    }

    private void Update()
    {
        for (int count = pending.Count; count > 0; count--)
        {
            pending.Dequeue()();
        }
    }
}

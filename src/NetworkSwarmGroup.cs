/*
 * Connects a SwarmGroupController on the same object to the network. Each Send method wraps its
 * arguments in a PUN RPC on this photonView. Each [PunRPC] handler passes the received values to
 * the matching controller method. Most commands target All, so the sender applies its own command
 * through the same handler as everyone else. Group state travels as byte arrays: full updates go
 * to Others, and receivers accept only newer packages for their own group. A new player asks the
 * master client for initial state, which is answered to Others with a target id. In the editor,
 * sends and receives can be logged to a text file.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(SwarmGroupController))]
public class NetworkSwarmGroup : Photon.MonoBehaviour
{
  public bool LoggingEnabled;

  /// <summary>
  /// Here RequestType is only written into the SendGroupUpdate log line; it is not sent with the
  /// bytes.
  /// </summary>
  public enum RequestType { MoveToPoint, StoppMovement, Split, Merge, Formation, Update, RangeAttack, Fight };

  private SwarmGroupController swarmGroupController;

  /// <summary>
  /// Holds the last array sent by SendGroupUpdate. It starts empty, so the first non-empty update
  /// always goes out.
  /// </summary>
  private byte[] lastSendGroupUpdate = new byte[0];
  /// <summary>
  /// Holds the timestamp of the newest package accepted in OnGroupUpdate. It starts at 0, so the
  /// first package with a positive timestamp is accepted.
  /// </summary>
  private double lastReceivePackage = 0;

  private StreamWriter trafficWriter;

  private void Awake()
  {
    swarmGroupController = GetComponent<SwarmGroupController>();

    // Logging is forced off outside the editor, so trafficWriter exists only in editor sessions
    // where the inspector flag is set.
    if (!Application.isEditor)
    {
      LoggingEnabled = false;
    }

    if (LoggingEnabled)
    {
      // Creates one file per photonView id. Opening a writer on an existing name replaces the
      // earlier file's contents.
      trafficWriter = new StreamWriter("SwarmGroup_" + photonView.viewID + ".txt");
    }
  }

  private void OnApplicationQuit()
  {
    if (LoggingEnabled)
    {
      // OnDestroy closes the writer only for the owning view, so writers of other views are closed
      // here when the application quits.
      trafficWriter.Close();
    }
  }

  private void OnDestroy()
  {
    if (photonView.isMine && LoggingEnabled)
    {
      trafficWriter.Close();
    }
  }

  public void SendOnSwarmMove(Vector3 tapPosition, int groupID)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendOnSwarmMove: " + tapPosition + " " + groupID);
    // Because the target is All, this client also receives the command through
    // RequestOnMoveToPoint. The argument order must match the handler's (id, position) parameters.
    PhotonNetwork.RPC(photonView, "RequestOnMoveToPoint", PhotonTargets.All, true,
      groupID, tapPosition);
  }

  public void SendOnSwarmStop(Vector3 tapPosition, int groupID)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendOnSwarmStop: " + groupID);
    // The tap position is sent even though the log line leaves it out. The handler forwards it to
    // RequestOnStoppGroupMovement.
    PhotonNetwork.RPC(photonView, "RequestOnStoppGroupMovement", PhotonTargets.All, true,
      groupID, tapPosition);
  }

  public void SendSplit(int groupID)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendSplit: " + groupID);
    PhotonNetwork.RPC(photonView, "RequestOnSplit", PhotonTargets.All, true,
      groupID);
  }

  public void SendPrepareRangeAttack(int groupID)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendPrepareRangeAttack: " + groupID);
    PhotonNetwork.RPC(photonView, "RequestOnRangeAttack", PhotonTargets.All, true,
      groupID);
  }

  public void SendFireRangeAttack(int groupID, Vector3 targetPos)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendFireRangeAttack: " + groupID + " " + targetPos);
    PhotonNetwork.RPC(photonView, "RequestOnFiredRangeAttack", PhotonTargets.All, true,
      groupID, targetPos);
  }

  public void SendPrepareHeroRangeAttack(int groupID, int skillID)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendPrepareHeroRangeAttack: " + groupID + ", " + skillID);
    PhotonNetwork.RPC(photonView, "RequestOnHeroRangeAttack", PhotonTargets.All, true,
      groupID, skillID);
  }

  public void SendFireHeroRangeAttack(int groupID, int skillEffectType, bool isFullUpgrade)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendFireRangeAttack: " + groupID + ", " + skillEffectType);
    PhotonNetwork.RPC(photonView, "RequestOnFiredHeroRangeAttack", PhotonTargets.All, true,
      groupID, skillEffectType, isFullUpgrade);
  }

  public void SendUseHeroSkill(int groupID, int heroSkillID)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendUseHeroSkill: " + groupID + " " + heroSkillID);
    PhotonNetwork.RPC(photonView, "RequestUseHeroSkill", PhotonTargets.All, true,
      groupID, heroSkillID);
  }

  public void SendDestroyOnMerge(int groupID, int winnerID, Vector3 lastSwarmPosition)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendDestroyOnMerge: " + groupID);
    PhotonNetwork.RPC(photonView, "RequestDestroyOnMerge", PhotonTargets.All, true,
      groupID, winnerID, lastSwarmPosition);
  }

  public void SendDeactivateSwarm(int groupID, int swarmID)
  {
    // Only the master client sends deactivations, so each deactivation reaches every client once.
    // On other clients the call returns without sending anything.
    if (!PhotonNetwork.isMasterClient)
    {
      return;
    }
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendDestroySwarm: " + groupID + " " + swarmID);
    PhotonNetwork.RPC(photonView, "RequestDeactivateSwarm", PhotonTargets.All, true,
      groupID, swarmID);
  }

  public void SendInitGroupUpdate(byte[] bytes, int targetId)
  {
    if (LoggingEnabled)
    {
      string read = string.Empty;
      // Bytes are concatenated as decimal numbers without separators, so {1, 23} and {12, 3} both
      // log as "123".
      for (int i = 0; i < bytes.Length; i++)
      {
        read += bytes[i];
      }

      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendInitGroupUpdate: " + read);
    }
    // Sent to Others only. targetId travels with the state so receivers can pass it to
    // SwarmGroupController.OnInitGroupUpdate.
    PhotonNetwork.RPC(photonView, "OnInitGroupUpdate", PhotonTargets.Others, true, bytes, targetId);
  }


  public void SendRequestOnGroupInit(int groupId, int targetId)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendRequestOnGroupInit: " + groupId);
    // Only the master client receives this request. Its handler hands groupId and targetId to
    // RequestOnGroupUpdateForNewPlayer.
    PhotonNetwork.RPC(photonView, "OnRequestInitGroupUpdate", PhotonTargets.MasterClient, true, groupId, targetId);
  }

  public void SendGroupUpdate(byte[] bytes, RequestType requestType)
  {
    // An update with the same content as the previous send is dropped, compared element by
    // element. The caller's array itself is stored below rather than a copy, so callers should
    // pass a new array for each update.
    if (lastSendGroupUpdate.SequenceEqual(bytes))
    {
      if (LoggingEnabled)
        trafficWriter.WriteLine("Blocked SendGroupUpdate");
      return;
    }

    if (LoggingEnabled)
    {
      string read = string.Empty;
      for (int i = 0; i < bytes.Length; i++)
      {
        read += bytes[i];
      }

      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendGroupUpdate: " + requestType + " " + read);
    }

    // Sent to Others, so the sending client, which already holds this state, does not receive it
    // back.
    PhotonNetwork.RPC(photonView, "OnGroupUpdate", PhotonTargets.Others, true, bytes);
    lastSendGroupUpdate = bytes;
  }

  public void SendRespawn(int groupID, Vector2 pos, byte legions, byte heroID, bool isBot)
  {
    // Respawn, merge and fight requests go to all clients without being logged.
    PhotonNetwork.RPC(photonView, "RequestRespawn", PhotonTargets.All, true, groupID, pos, legions, heroID, isBot);
  }

  public void SendMergeSwarms(int groupID, int swarmID1, int swarmID2)
  {
    PhotonNetwork.RPC(photonView, "RequestMergeSwarms", PhotonTargets.All, true, groupID, swarmID1, swarmID2);
  }

  public void SendFightSwarms(int groupID, int swarmID1, int swarmID2, bool isSwarmStunned)
  {
    PhotonNetwork.RPC(photonView, "RequestFightSwarms", PhotonTargets.All, true, groupID, swarmID1, swarmID2, isSwarmStunned);
  }

  public void SendOnAIMove(Vector3 tapPosition, int groupID)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine(">>> " + DateTime.Now.ToString("hh:mm:ss:ms") + " SendOnAIMove: " + tapPosition + " " + groupID);
    PhotonNetwork.RPC(photonView, "RequestOnMoveToPoint", PhotonTargets.All, true, groupID, tapPosition);
  }

  [PunRPC]
  private void OnRequestInitGroupUpdate(int groupdId, int targetId)
  {
    if (LoggingEnabled)
    {
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " OnInitGroupUpdate: " + groupdId);
    }
    swarmGroupController.RequestOnGroupUpdateForNewPlayer(groupdId, targetId);
  }

  [PunRPC]
  private void OnInitGroupUpdate(byte[] groupPackageBytes, int targetId)
  {
    // The package is deserialized first so the log line can print it.
    GroupPackage package = GroupPackage.ReadBytes(groupPackageBytes);
    if (LoggingEnabled)
    {
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " OnInitGroupUpdate: " + package);
    }
    swarmGroupController.OnInitGroupUpdate(package, targetId);
  }

  [PunRPC]
  private void OnGroupUpdate(byte[] groupPackageBytes)
  {
    GroupPackage package = GroupPackage.ReadBytes(groupPackageBytes);
    if (LoggingEnabled)
    {
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " OnGroupUpdate: " + package.RequestType);
    }

    // Packages for another group, or with a timestamp not greater than the last accepted one, are
    // ignored. This stops a late or duplicate update from rolling the group back: after accepting
    // 10.5, packages stamped 10.2 or 10.5 are dropped.
    if (package.OwnerID == swarmGroupController.GetGroupId() && package.Timestamp > lastReceivePackage)
    {
      lastReceivePackage = package.Timestamp;
      swarmGroupController.OnGroupUpdate(package);
    }
  }

  [PunRPC]
  private void RequestOnMoveToPoint(int id, Vector3 targetPosition)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnMoveToPoint: " + id + " " + targetPosition);
    swarmGroupController.RequestOnMoveToPoint(id, targetPosition);
  }

  [PunRPC]
  private void RequestOnStoppGroupMovement(int id, Vector3 targetPosition)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnStoppGroupMovement: " + id);
    swarmGroupController.RequestOnStoppGroupMovement(id, targetPosition);
  }

  [PunRPC]
  private void RequestOnSplit(int id)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnSplit: " + id);
    swarmGroupController.RequestOnSplit(id);
  }

  [PunRPC]
  private void RequestOnRangeAttack(int id)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnRangeAttack: " + id);
    swarmGroupController.RequestPrepareRangeAttack(id);
  }

  [PunRPC]
  private void RequestOnFiredRangeAttack(int id, Vector3 targetPos)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnFiredRangeAttack: " + id);
    swarmGroupController.RequestFireRangeAttack(id, targetPos);
  }

  [PunRPC]
  private void RequestOnHeroRangeAttack(int groupID, int skillID)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnHeroRangeAttack: " + groupID + "," + skillID);
    swarmGroupController.RequestPrepareHeroRangeAttack(groupID, skillID);
  }

  [PunRPC]
  private void RequestOnFiredHeroRangeAttack(int groupID, int skillEffectType, bool isFullUpgrade)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " RequestOnFiredHeroRangeAttack: " + groupID + "," + skillEffectType);
    swarmGroupController.RequestFireHeroRangeAttack(groupID, skillEffectType, isFullUpgrade);
  }

  [PunRPC]
  private void RequestUseHeroSkill(int id, int heroSkillID)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " RequestUseHeroSkill: " + id + " " + heroSkillID);
    swarmGroupController.RequestUseHeroSkill(id, heroSkillID);
  }

  [PunRPC]
  private void RequestDestroyOnMerge(int groupID, int winnerID, Vector3 lastSwarmPositon)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " RequestDestroyOnMerge: " + groupID);
    swarmGroupController.RequestDestroyOnMerge(groupID, winnerID, lastSwarmPositon);
  }

  [PunRPC]
  private void RequestDeactivateSwarm(int groupID, int swarmID)
  {
    if (LoggingEnabled)
      trafficWriter.WriteLine("<<< " + DateTime.Now.ToString("hh:mm:ss:ms") + " RequestDeactivateSwarm: " + groupID + " " + swarmID);
    swarmGroupController.RequestDeactivateSwarm(groupID, swarmID);
  }

  [PunRPC]
  private void RequestRespawn(int groupID, Vector2 pos, byte legions, byte heroID, bool isBot)
  {
    swarmGroupController.RequestRespawn(groupID, pos, legions, heroID, isBot);
  }

  [PunRPC]
  private void RequestMergeSwarms(int groupID, int swarmID1, int swarmID2)
  {
    swarmGroupController.RequestMergeSwarms(groupID, swarmID1, swarmID2);
  }

  [PunRPC]
  private void RequestFightSwarms(int groupID, int swarmID1, int swarmID2, bool isSwarmStunned)
  {
    swarmGroupController.RequestFightSwarms(groupID, swarmID1, swarmID2, isSwarmStunned);
  }
}

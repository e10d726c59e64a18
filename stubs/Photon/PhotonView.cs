// Stand-in for PUN classic's PhotonView and Photon.MonoBehaviour: a networked object's id, owner and
// instantiation data, and RPCs by method name. Offline, an RPC that includes the local client runs
// at once on the view's GameObject; one meant only for others reaches nobody.
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        private PhotonView pvCache;

        /// <summary>The PhotonView on this GameObject (looked up until found, then cached).</summary>
        public PhotonView photonView
        {
            get
            {
                if (pvCache == null)
                {
                    pvCache = GetComponent<PhotonView>();
                }

                return pvCache;
            }
        }
    }
}

public class PhotonView : Photon.MonoBehaviour
{
    [SerializeField]
    internal int viewIdField;

    /// <summary>The actor number of the owner; 0 for scene objects, which the master client controls.</summary>
    public int ownerId;

    /// <summary>The viewID of the first view of the instantiated object (0 when placed in a scene).</summary>
    public int instantiationId;

    private object[] instantiationDataField;

    /// <summary>Views with ids below 1000 belong to the scene; from 1000 on, id / 1000 is the creator's actor number.</summary>
    public int viewID
    {
        get { return viewIdField; }
        set
        {
            PhotonNetwork.UnregisterView(this);
            viewIdField = value;
            PhotonNetwork.RegisterView(this);
        }
    }

    public bool isSceneView
    {
        get { return viewIdField / 1000 == 0; }
    }

    public PhotonPlayer owner
    {
        get { return PhotonPlayer.Find(ownerId); }
    }

    public bool isMine
    {
        get { return ownerId == PhotonNetwork.player.ID || (isSceneView && PhotonNetwork.isMasterClient); }
    }

    /// <summary>The data passed to PhotonNetwork.Instantiate (readable from Awake on).</summary>
    public object[] instantiationData
    {
        get { return instantiationDataField ?? (instantiationDataField = PhotonNetwork.GetInstantiationData(instantiationId)); }
        set { instantiationDataField = value; }
    }

    public static PhotonView Find(int viewID)
    {
        return PhotonNetwork.FindView(viewID);
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, false, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, targetPlayer, false, parameters);
    }

    public void RpcSecure(string methodName, PhotonTargets target, bool encrypt, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, encrypt, parameters);
    }

    public void RpcSecure(string methodName, PhotonPlayer targetPlayer, bool encrypt, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, targetPlayer, encrypt, parameters);
    }

    private void Awake()
    {
        PhotonNetwork.RegisterView(this);
    }

    private void OnDestroy()
    {
        PhotonNetwork.UnregisterView(this);
        PhotonNetwork.ForgetInstantiation(this);
    }

    public override string ToString()
    {
        return "View (" + viewIdField / 1000 + ")" + viewIdField + " on " + (this != null ? gameObject.name : "destroyed object")
               + (isSceneView ? " (scene)" : string.Empty);
    }
}

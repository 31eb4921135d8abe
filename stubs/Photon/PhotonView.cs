// Stand-in for PUN's PhotonView: the id, owner and synchronization of a networked object. Its
// observed components are the IPunObservable ones on its GameObject.
using System.Linq;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    public int viewID;
    public ViewSynchronization synchronization = ViewSynchronization.UnreliableOnChange;

    public PhotonPlayer owner { get; internal set; }
    public bool isMine { get { return owner == null || owner.IsLocal; } }

    internal IPunObservable[] Observed { get { return GetComponents<MonoBehaviour>().OfType<IPunObservable>().ToArray(); } }
}

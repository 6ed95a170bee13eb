/*
 * Keeps a GameObject's position and rotation matched over Photon: the writing side sends both each
 * serialization pass, and the reading side overwrites its transform with them in the same order.
 */
using UnityEngine;

namespace rpg
{

    public class PUNServerView : MonoBehaviour, IPunObservable
    {

        private void Awake()
        {
            DontDestroyOnLoad( this );
        }

        public void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
        {
            if( stream.isWriting )
            {
                stream.SendNext( transform.position );
                stream.SendNext( transform.rotation );
                return;
            }
            transform.position = (Vector3)stream.ReceiveNext();
            transform.rotation = (Quaternion)stream.ReceiveNext();
        }

    }

}

// Stand-in for PUN classic's PhotonView, PhotonStream, PhotonMessageInfo and IPunObservable (global namespace).
using System.Collections.Generic;

public interface IPunObservable
{
	void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info );
}

public struct PhotonMessageInfo
{
}

public class PhotonStream
{
	readonly List<object> m_data = new List<object>();
	int m_read;

	public PhotonStream( bool write, object[] incomingData )
	{
		isWriting = write;
		if( incomingData != null ) m_data.AddRange( incomingData );
	}

	public bool isWriting { get; private set; }

	public void SendNext( object obj )
	{
		m_data.Add( obj );
	}

	public object ReceiveNext()
	{
		return m_data[m_read++];
	}

	public object[] ToArray()
	{
		return m_data.ToArray();
	}
}

public class PhotonView : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Does nothing here; PUN hands the view's ownership to newOwner and tells the other players.
	/// </summary>
	public void TransferOwnership( PhotonPlayer newOwner )
	{
	}
}

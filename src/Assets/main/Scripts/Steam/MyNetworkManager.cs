using Mirror;
using UnityEngine;
public class MyNetworkManager : NetworkManager
{
    /// <summary>
    /// This runs on the server for each client drop; the handler is notified before Mirror's base
    /// cleanup.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        //get disconnect Packet from Server and send the information to handler
            ConnectHandler.Instance.ClientDisconnect();
        base.OnServerDisconnect(conn);
    }
}

/*
 * Runs the Mirror join, rejoin and leave handshakes for a lobby or a running game. On start the
 * host picks a random lobby id, and each client sends a command that the server answers with the
 * name-input flow before the game starts, or with a rejoin check against the lobbyId and myId
 * saved in PlayerPrefs. A join goes from client command to server (player added) to target RPC
 * (names, board, team mode) and back to the server, which broadcasts the newcomer. On a disconnect
 * the server asks every client for its id, waits for all replies, and treats ids nobody reported
 * as gone.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConnectHandler : NetworkBehaviour
{
    /// <summary>
    /// Only the first handler created is kept; later ones leave Instance unchanged.
    /// </summary>
    public static ConnectHandler Instance;

    [Header("Manager")]
    [SerializeField] private GameHandler gameHandler;
    [SerializeField] private LobbyHandler lobbyHandler;

    int clientCount;
    int lobbyId; //nicht bei jedem Client vorhanden sondern nur Host

    /// <summary>
    /// Server-side player indices that dropped after the game started; reconnecting clients receive
    /// this list to check whether they may rejoin.
    /// </summary>
    List<int> disconnectedPlayers = new List<int>();
    /// <summary>
    /// playerResponse counts replies to the disconnect poll, and playerThere marks which player
    /// indices replied.
    /// </summary>
    int playerResponse;
    bool[] playerThere;

    bool ready;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
    }

    public bool IsReady()
    {
        // The host counts as ready at once; a client becomes ready only after a join or a
        // successful rejoin.
        return ready || isServer;
    }

    private void Start()
    {
        if (isServer)
        {
            // The integer overload excludes the maximum, so the id lies between 0 and 999999999.
            lobbyId = Random.Range(0, 1000000000);
        }
        else
        {
            ClientConnectedCMD();
        }
    }

    [Command(requiresAuthority = false)]
    void ClientConnectedCMD(NetworkConnectionToClient sender = null)
    {
        clientCount++;
        if (gameHandler.HasGameStarted())
        {
            StartUpClientTRPC(sender, lobbyId, disconnectedPlayers.ToArray());
        }
        else
        {
            OpenNameInput(sender, lobbyId);
        }
    }

    [TargetRpc]
    void OpenNameInput(NetworkConnection target, int _lobbyId)
    {
        // Saved so a later reconnect can be matched against this lobby in StartUpClientTRPC.
        PlayerPrefs.SetInt("lobbyId", _lobbyId);
        lobbyHandler.StartUp();
    }

    [TargetRpc]
    void StartUpClientTRPC(NetworkConnection target, int _lobbyId, int[] _disconnectedPlayers)
    {
        //Überprüfung ob Lobby mit Server übereinstimmt
        if (PlayerPrefs.GetInt("lobbyId") == _lobbyId)
        {
            for(int i = 0; i < _disconnectedPlayers.Length; i++)
            {//Checken ob der Client ausgeloggt war u vor kurzen war
                if (_disconnectedPlayers[i] == PlayerPrefs.GetInt("myId"))
                {
                    ready = true;
                    gameHandler.Rejoin(_disconnectedPlayers[i]);
                    return;
                }
            }
        }
        // Reached when the lobby id differs or this client's id is not in the list, so the client
        // leaves.
        Leave();
    }

    //Player joins Lobby
    [Command(requiresAuthority = false)]
    public void PlayerJoinCMD(string _name, NetworkConnectionToClient sender = null)
    {
        gameHandler.AddNewPlayer(_name); //Server fügt Player hinzu
        PlayerJoinTRPC(sender, gameHandler.GetPlayerNames(), lobbyHandler.getCurSelectedBoardName(), gameHandler.IsTeamMode());
    }

    [TargetRpc]
    void PlayerJoinTRPC(NetworkConnection target, string[] _namen, string _curBoardName, bool _isTeam)
    {
        // The server appended the new player last, so its index is the name count minus one; with
        // three names the id is 2, and the loop replays indices 0 and 1.
        int playerId = _namen.Length - 1;
        gameHandler.SetMyId(playerId);
        gameHandler.SetTeamMode(_isTeam);
        lobbyHandler.ChangeIsTeam(_isTeam);
        lobbyHandler.SetBoardName(_curBoardName);
        for (int i = 0; i < playerId; i++)
        {
            gameHandler.AddNewPlayer(_namen[i]);
            lobbyHandler.ShowNewPlayerClient(i);
        }
        ready = true;
        PlayerJoinedCMD(playerId);
    }
    [Command(requiresAuthority = false)] //CMD call from client
    void PlayerJoinedCMD(int _playerID)
    {
        lobbyHandler.ShowNewPlayerHost(_playerID);
        PlayerJoinedRPC(gameHandler.GetPlayerName(_playerID), _playerID);
    }
    [ClientRpc]
    void PlayerJoinedRPC(string _playerName, int _playerID)
    {
        // The host already holds the player, and a client with a negative id has not joined yet.
        // The newcomer passes this check, which adds its own entry, since the replay loop stopped
        // before its index.
        if(isServer || gameHandler.GetMyId() < 0)
        {
            return;
        }

        gameHandler.AddNewPlayer(_playerName);
        lobbyHandler.ShowNewPlayerClient(_playerID);
    }

    public void Leave()
    {
        if (isServer)
        {
            GameObject.FindGameObjectWithTag("NetworkManager").GetComponent<MyNetworkManager>().StopHost();
        }
        else
        {
            GameObject.FindGameObjectWithTag("NetworkManager").GetComponent<MyNetworkManager>().StopClient();
        }
    }

    public void ClientDisconnect()
    {
        // Starts a new poll: the counters reset and the array is sized to the current player
        // count.
        clientCount--;
        playerResponse = 0;
        playerThere = new bool[gameHandler.GetPlayerAnzahl()];
        StartCoroutine(WaitForEvenPlayerCount());
        ClientDisconnectRPC();
    }

    [ClientRpc]
    void ClientDisconnectRPC()
    {
        if (isServer)
        {
            return;
        }
        ClientDisconnectCMD(gameHandler.GetMyId());//reporte an server, dass Client ausgelogged
    }
    [Command(requiresAuthority = false)] //CMD call from client
    void ClientDisconnectCMD(int _playerID)
    {
        // A client without an id still counts as a reply but marks no slot.
        if (_playerID > -1)
        {
            playerThere[_playerID] = true;
        }
        playerResponse++;
    }
    IEnumerator WaitForEvenPlayerCount()
    {
        // clientCount was already reduced, so this waits for one reply from each remaining client.
        yield return new WaitUntil(() => clientCount == playerResponse);
        for (int i = 0; i < gameHandler.GetPlayerAnzahl(); i++)
        {
            if (!playerThere[i])
            {//Spieler hat sich ausgeloggt
                // Once the game has started, the slot is kept so the player can rejoin; in the
                // lobby every client is told the player left.
                if (gameHandler.HasGameStarted())
                {
                    disconnectedPlayers.Add(i);
                }
                else
                {
                    PlayerLeftedRPC(i);
                }
            }
        }
    }
    [ClientRpc]
    void PlayerLeftedRPC(int _player)
    {
        lobbyHandler.PlayerLeftLobby(_player);
    }
    public void GameOverCleanUp()
    {
        // At game end, players who are still disconnected are announced as gone, and the list is
        // emptied.
        for(int i = 0; i < disconnectedPlayers.Count; i++)
        {
            PlayerLeftedRPC(disconnectedPlayers[i]);
        }
        disconnectedPlayers = new List<int>();
    }
    public void RemoveDisconnectedPlayer(int _playerId)
    {
        disconnectedPlayers.Remove(_playerId);
    }
}

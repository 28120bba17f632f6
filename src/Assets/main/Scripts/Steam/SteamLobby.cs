/*
 * Connects Steam matchmaking to the Mirror NetworkManager on the same object. Hosting creates a
 * public Steam lobby; once Steam reports success, it starts the Mirror host and publishes the
 * host's Steam ID, a lobby name and the host's persona name as lobby data. Joining, from a list
 * entry or a Steam invite, enters the lobby, and on entry a client uses the host's ID as the
 * network address and starts the Mirror client. Listing stores the matching lobby IDs and requests
 * each lobby's data, so MainMenue can show them as updates arrive.
 */
using UnityEngine;
using Steamworks;
using Mirror;
using static UnityEngine.UI.GridLayoutGroup;
using System.Collections.Generic;

public class SteamLobby : MonoBehaviour
{
    /// <summary>
    /// Only the first SteamLobby to start sets this; later instances leave it unchanged.
    /// </summary>
    public static SteamLobby Instance;

    //Callbacks
    protected Callback<LobbyCreated_t> LobbyCreated;
    protected Callback<GameLobbyJoinRequested_t> JoinRequest;
    protected Callback<LobbyEnter_t> LobbyEntered;


    //Variables
    [HideInInspector] public ulong CurrentLobbyID;
    private const string HostAdressKey = "HostAddress";
    private NetworkManager manager;

    //Lobby List
    public List<CSteamID> lobbyIDs = new List<CSteamID>();
    protected Callback<LobbyMatchList_t> LobbyList;
    protected Callback<LobbyDataUpdate_t> LobbyDataUpdated;

    private void Start()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        manager = GetComponent<NetworkManager>();

        // The handlers below run only for events Steam dispatches after these registrations in
        // Start.
        LobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        JoinRequest = Callback<GameLobbyJoinRequested_t>.Create(OnJoinRequest);
        LobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);


        LobbyList = Callback<LobbyMatchList_t>.Create(OnGetLobbyList);
        LobbyDataUpdated = Callback<LobbyDataUpdate_t>.Create(OnGetLobbyData);
    }
    #region Host & Join

    public void HostLobby()
    {
        // Capacity matches the NetworkManager's maxConnections, and the result arrives in
        // OnLobbyCreated.
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, manager.maxConnections);
    

       
    }

    private void OnLobbyCreated(LobbyCreated_t _callback)
    {
        // A failed creation returns without telling the menu, so its loading screen stays up.
        if(_callback.m_eResult != EResult.k_EResultOK)
        {
            return;
        }

        Debug.Log("Lobby Created");
        manager.StartHost();

        // Joining clients read HostAddress in OnLobbyEntered, and MainMenue.DisplayLobbies
        // compares hostName against friends' names.
        SteamMatchmaking.SetLobbyData(new CSteamID(_callback.m_ulSteamIDLobby), HostAdressKey, SteamUser.GetSteamID().ToString());
        SteamMatchmaking.SetLobbyData(new CSteamID(_callback.m_ulSteamIDLobby), "name", SteamFriends.GetPersonaName() + "'s Lobby");
        SteamMatchmaking.SetLobbyData(new CSteamID(_callback.m_ulSteamIDLobby), "hostName", SteamFriends.GetPersonaName());
    }

    private void OnJoinRequest(GameLobbyJoinRequested_t _callback)
    {
        Debug.Log("Request to join Lobby");
        // Accepting a Steam invite goes through the same path as clicking a lobby entry.
        JoinLobby(_callback.m_steamIDLobby);
    }

    private void OnLobbyEntered(LobbyEnter_t _callback)
    {
        CurrentLobbyID = _callback.m_ulSteamIDLobby;

        // The host also receives LobbyEnter for its own lobby; with the server already running, it
        // only records the ID.
        if(NetworkServer.active) { return; }

        manager.networkAddress = SteamMatchmaking.GetLobbyData(new CSteamID(_callback.m_ulSteamIDLobby), HostAdressKey);
        manager.StartClient();
    }

    public void JoinLobby(CSteamID lobbyID)
    {
        // An object tagged Manager with a MainMenue component must exist here to show the loading
        // screen.
        GameObject.FindGameObjectWithTag("Manager").GetComponent<MainMenue>().JoinLobby();

        SteamMatchmaking.JoinLobby(lobbyID);
    }
    #endregion

    #region Lobby List
    public void GetLobbiesList()
    {
        // Old IDs are cleared so lobbyIDs holds only the latest results.
        if(lobbyIDs.Count > 0)
        {
            lobbyIDs.Clear();
        }

        SteamMatchmaking.AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter.k_ELobbyDistanceFilterDefault);
        SteamMatchmaking.RequestLobbyList();
    }

    void OnGetLobbyList(LobbyMatchList_t result)
    {
        GameObject.FindGameObjectWithTag("Manager").GetComponent<MainMenue>().DestroyLobbies();

        // Each lobby's data is requested separately, and every answer raises OnGetLobbyData, which
        // passes the full ID list to DisplayLobbies.
        for (int i = 0; i < result.m_nLobbiesMatching; i++)
        {
            CSteamID lobbyID = SteamMatchmaking.GetLobbyByIndex(i);
            lobbyIDs.Add(lobbyID);
            SteamMatchmaking.RequestLobbyData(lobbyID);
        }
    }

    void OnGetLobbyData(LobbyDataUpdate_t result)
    {
        // Skips the update when the Manager-tagged object has no MainMenue component.
        if (GameObject.FindGameObjectWithTag("Manager").GetComponent<MainMenue>() == null) { return; }

        GameObject.FindGameObjectWithTag("Manager").GetComponent<MainMenue>().DisplayLobbies(lobbyIDs, result);
    }
    #endregion
}

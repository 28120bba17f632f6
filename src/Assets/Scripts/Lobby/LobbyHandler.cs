/*
 * Drives the pre-game lobby on both host and clients. The host lists finished saved boards, picks
 * one, switches between team and solo layouts, reorders team slots and starts the game. Each
 * public host action updates the host's own widgets and then mirrors itself to clients through a
 * ClientRpc. Clients keep a parallel set of widgets (the client_ fields), which those RPCs and the
 * join/leave calls refresh. Player names and counts are read from gameHandler, so it has to be
 * updated before views are redrawn, and soloPlayers is torn down and rebuilt whenever the mode
 * flips.
 */
using Mirror;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class LobbyHandler : NetworkBehaviour, IClick {
    public static LobbyHandler Instance;
    [SerializeField] private GameHandler gameHandler;
    [SerializeField] private ConnectHandler connectHandler;
    [Header("Host")]
    [SerializeField] private GameObject boardItemPrefab;
    [SerializeField] private Transform boardItemHolder;
    [SerializeField] private GameObject gameSettings;
    [SerializeField] private Toggle teamToggle;
    [SerializeField] private TMP_InputField[] jokerInputs;
    [SerializeField] private GameObject host_TeamPanel;
    [SerializeField] private PlayerItemScript[] host_TeamPlayers;
    [SerializeField] private GameObject host_SoloPlayerPrefab;
    [SerializeField] private Transform host_SoloPlayerHolder;
    [Header("Client")]
    [SerializeField] private GameObject client_TeamPanel;
    [SerializeField] private PlayerItemScript[] client_TeamPlayers;
    [SerializeField] private GameObject client_SoloPlayerPrefab;
    [SerializeField] private Transform client_SoloPlayerHolder;
    [SerializeField] private GameObject nameInputPanel;
    [SerializeField] private TMP_InputField nameInput;
    [SerializeField] private TMP_Text boardNameText;    
    private List<PlayerItemScript> soloPlayers = new List<PlayerItemScript>();
    private List<BoardItemScript> boards = new List<BoardItemScript>();
    /// <summary>
    /// Index into boards of the highlighted board; it starts at 0, which BoardClick unhighlights
    /// before the first real selection.
    /// </summary>
    private int curSelectedBoard;
    private string curSelectedBoardName = "";
    /// <summary>
    /// -1 means no team slot is waiting for a swap partner; otherwise it holds the first slot
    /// clicked in SwitchClick.
    /// </summary>
    private int curSelectedSwitchPlayer = -1;

    private void Awake() {
        // Only the first instance to wake registers itself; later instances leave Instance
        // unchanged.
        if(Instance == null) {
            Instance = this;
        }
    }

    public string getCurSelectedBoardName() {
        return curSelectedBoardName;
    }

    /// <summary>
    /// The host builds the board list; a client only clears the board-name label until
    /// BoardClickRPC fills it.
    /// </summary>
    public void StartUp() {
        if(isServer) {
            LoadDirectories();
        } else {
            SetBoardName("");
        }
    }

    private void LoadDirectories() {
        var dirs = Directory.GetDirectories(Application.persistentDataPath + "/Boards");
        foreach(string dir in dirs) {
            var data = BoardSaver.LoadBoard(dir);
            // Boards that fail to load or are not marked finished get no list entry.
            if(data == null || !data.finished) {
                continue;
            }

            boards.Add(Instantiate(boardItemPrefab, boardItemHolder).GetComponent<BoardItemScript>());
            // Each item is given its position in boards, which comes back through Click as the
            // index BoardClick uses.
            boards[boards.Count - 1].StartUp(this, data.boardName, boards.Count - 1);

        }
        // With no playable board the host leaves instead of opening an empty lobby; otherwise the
        // first board is selected, which also sends its name to clients.
        if(boards.Count < 1) {
            connectHandler.Leave();
            return;
        }
        BoardClick(0);
    }

    public void ShowNewPlayerHost(int _playerID) {
        if(gameHandler.IsTeamMode()) {
            host_TeamPlayers[_playerID].gameObject.SetActive(true);
            host_TeamPlayers[_playerID].StartUp(gameHandler.GetPlayerName(_playerID), _playerID);
        } else {
            DisplaySoloPlayer();
        }
    }

    public void KickPlayer(int _player) {
        KickPlayerRPC(_player);
    }
    /// <summary>
    /// Runs on every client; only the non-host client whose id matches disconnects itself.
    /// </summary>
    [ClientRpc]
    private void KickPlayerRPC(int _player) {
        if(isServer || _player != gameHandler.GetMyId()) {
            return;
        }

        connectHandler.Leave();
    }

    /// <summary>
    /// Team mode shows the fixed six team slots, fills the first GetPlayerAnzahl() of them and
    /// hides the rest. Solo mode destroys all solo items and rebuilds one per player. Clients then
    /// repeat the change through TeamToggleRPC.
    /// </summary>
    public void TeamToggle(bool _on) {
        gameHandler.SetTeamMode(_on);
        host_TeamPanel.SetActive(_on);
        host_SoloPlayerHolder.gameObject.SetActive(!_on);
        if(_on) {
            for(int i = 0; i < gameHandler.GetPlayerAnzahl(); i++) {
                host_TeamPlayers[i].gameObject.SetActive(true);
                host_TeamPlayers[i].StartUp(gameHandler.GetPlayerName(i), i);
            }
            for(int i = gameHandler.GetPlayerAnzahl(); i < 6; i++) {
                host_TeamPlayers[i].gameObject.SetActive(false);
            }
        } else {
            for(int j = 0; j < soloPlayers.Count; j++) {
                Destroy(soloPlayers[j].gameObject);
            }
            soloPlayers = new List<PlayerItemScript>();
            for(int i = 0; i < gameHandler.GetPlayerAnzahl(); i++) {
                DisplaySoloPlayer();
            }
        }

        //RPC

        TeamToggleRPC(_on);
    }

    [ClientRpc]
    private void TeamToggleRPC(bool _on) {
        // The host already redrew its own view in TeamToggle.
        if(isServer) {
            return;
        }

        gameHandler.SetTeamMode(_on);
        ChangeIsTeam(_on);
    }

    /// <summary>
    /// Only clickId 0, a board item, is handled; other ids are ignored.
    /// </summary>
    public void Click(int _info, int clickId = 0) {
        if(clickId == 0) {
            BoardClick(_info);
        }

    }

    /// <summary>
    /// Two clicks make one swap: the first stores the slot, and the second sends both slots and
    /// clears the choice. For example, clicks on 1 then 4 swap players 1 and 4 and reset the field
    /// to -1.
    /// </summary>
    public void SwitchClick(int _index) {
        if(curSelectedSwitchPlayer < 0) {
            curSelectedSwitchPlayer = _index;
        } else {
            SwitchRPC(curSelectedSwitchPlayer, _index);
            curSelectedSwitchPlayer = -1;
        }
    }


    /// <summary>
    /// Runs on the host and on clients, so every copy of gameHandler swaps the same two players
    /// before each side relabels its own two slots.
    /// </summary>
    [ClientRpc]
    private void SwitchRPC(int _p1, int _p2) {
        gameHandler.SwitchPlayers(_p1, _p2);

        if(isServer) {
            host_TeamPlayers[_p1].SetNameText(gameHandler.GetPlayerName(_p1), 0);
            host_TeamPlayers[_p2].SetNameText(gameHandler.GetPlayerName(_p2), 0);
        } else {
            client_TeamPlayers[_p1].SetNameText(gameHandler.GetPlayerName(_p1), 0);
            client_TeamPlayers[_p2].SetNameText(gameHandler.GetPlayerName(_p2), 0);
        }
    }

    /// <summary>
    /// Unhighlights the previous board, highlights the new one and reloads its saved data by folder
    /// name. A board saved in team mode forces team mode on and locks the toggle; otherwise the
    /// toggle stays usable and the current mode is kept.
    /// </summary>
    public void BoardClick(int _idx) {
        boards[curSelectedBoard].IsChoosen(false);
        boards[_idx].IsChoosen(true);
        curSelectedBoard = _idx;
        curSelectedBoardName = boards[_idx].GetBoardName();
        BoardData data = BoardSaver.LoadBoard(Application.persistentDataPath + "/Boards/" + curSelectedBoardName);
        teamToggle.interactable = !data.teamModus;
        if(data.teamModus) {
            TeamToggle(true);
            teamToggle.isOn = true;
        }
        BoardClickRPC(curSelectedBoardName);
    }

    [ClientRpc]
    private void BoardClickRPC(string _name) {
        if(isServer) {
            return;
        }
        SetBoardName(_name);
    }


    public void StartGame() {

        // Drops any half-finished slot swap.
        curSelectedSwitchPlayer = -1;
        int[] jokerAnz = new int[jokerInputs.Length];
        for(int i = 0; i < jokerInputs.Length; i++) {
            // A field that is empty or not a number leaves 0 for that joker.
            int.TryParse(jokerInputs[i].text, out jokerAnz[i]);
        }
        gameHandler.StartGame(curSelectedBoardName, jokerAnz);
    }

    public void ShowSettings(bool _show) {
        gameSettings.SetActive(_show);
    }

    public void SubmitName() {
        nameInputPanel.SetActive(false);
        connectHandler.PlayerJoinCMD(nameInput.text);
    }

    public void SetBoardName(string _boardName) {
        boardNameText.text = _boardName;
    }

    /// <summary>
    /// Client counterpart of the host branch in TeamToggle; here team slots only get their names
    /// set.
    /// </summary>
    public void ChangeIsTeam(bool _isTeam) {
        client_TeamPanel.SetActive(_isTeam);
        client_SoloPlayerHolder.gameObject.SetActive(!_isTeam);
        if(_isTeam) {
            for(int i = 0; i < gameHandler.GetPlayerAnzahl(); i++) {
                client_TeamPlayers[i].gameObject.SetActive(true);
                client_TeamPlayers[i].SetNameText(gameHandler.GetPlayerName(i), 0);
            }
            for(int i = gameHandler.GetPlayerAnzahl(); i < 6; i++) {
                client_TeamPlayers[i].gameObject.SetActive(false);
            }

        } else {

            for(int j = 0; j < soloPlayers.Count; j++) {
                Destroy(soloPlayers[j].gameObject);
            }
            soloPlayers = new List<PlayerItemScript>();
            for(int i = 0; i < gameHandler.GetPlayerAnzahl(); i++) {
                DisplaySoloPlayer();
            }
        }
    }

    public void ShowNewPlayerClient(int _playerID) {
        if(gameHandler.IsTeamMode()) {
            client_TeamPlayers[_playerID].gameObject.SetActive(true);
            client_TeamPlayers[_playerID].StartUp(gameHandler.GetPlayerName(_playerID), _playerID);
        } else {
            DisplaySoloPlayer();
        }
    }

    /// <summary>
    /// gameHandler drops the player first, so the names read afterwards are already shifted down.
    /// In solo mode the item at _playerId is destroyed and every later item is restarted with its
    /// new index and name; removing player 1 of 4, for example, renames items 1 and 2. In team mode
    /// the slots from _playerId up to the count read after RemovePlayer are relabelled, and the
    /// slot at that count is hidden.
    /// </summary>
    public void PlayerLeftLobby(int _playerId) {
        gameHandler.RemovePlayer(_playerId);
        if(!gameHandler.IsTeamMode()) {
            Destroy(soloPlayers[_playerId].gameObject);
            soloPlayers.RemoveAt(_playerId);
            for(int i = _playerId; i < soloPlayers.Count; i++) {
                soloPlayers[i].StartUp(gameHandler.GetPlayerName(i), i);
            }
        } else {
            if(isServer) {
                for(int i = _playerId; i < gameHandler.GetPlayerAnzahl(); i++) {
                    host_TeamPlayers[i].SetNameText(gameHandler.GetPlayerName(i), 0);
                }
                host_TeamPlayers[gameHandler.GetPlayerAnzahl()].gameObject.SetActive(false);
            } else {
                for(int i = _playerId; i < gameHandler.GetPlayerAnzahl(); i++) {
                    client_TeamPlayers[i].SetNameText(gameHandler.GetPlayerName(i), 0);
                }
                client_TeamPlayers[gameHandler.GetPlayerAnzahl()].gameObject.SetActive(false);
            }
        }
    }


    private void DisplaySoloPlayer() {
        // The new item's index is the list length before adding, so it shows the player name at
        // that next index.
        int i = soloPlayers.Count;
        if(isServer) {
            soloPlayers.Add(Instantiate(host_SoloPlayerPrefab, host_SoloPlayerHolder).GetComponent<PlayerItemScript>());
        } else {
            soloPlayers.Add(Instantiate(client_SoloPlayerPrefab, client_SoloPlayerHolder).GetComponent<PlayerItemScript>());
        }
        soloPlayers[i].StartUp(gameHandler.GetPlayerName(i), i);
    }

    /// <summary>
    /// This overload takes two values and does nothing with any click.
    /// </summary>
    public void Click(int _inf1, int _inf2, int clickId = 0) {
    }
}

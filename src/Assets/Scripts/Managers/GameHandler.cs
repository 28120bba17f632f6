/*
 * Holds the game state that host and clients share: the player list with points and jokers, the
 * loaded board and its colors, and which host or client panels are visible. The server starts a
 * game by loading a board file and broadcasting it through StartGameRPC. That RPC resets every
 * player unless a follow-up board was flagged, then hands the board to the board handler. Loading
 * screens are reference-counted in ShowLoading, so each show needs a matching hide, as in the
 * ready round where the server counts SendReady calls. A rejoining client asks the server for
 * state, rebuilds players and board from the targeted reply, then reports back, and the server
 * lifts its loading screen once the host's board panel is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mirror;
using TMPro;

/// <summary>
/// dieser script ist sowohl für den Host, als auch für den client
/// und handled alle Commands, die über alle Clients gehen und alle Daten, die sich ändern
/// </summary>
public class GameHandler : NetworkBehaviour
{
    #region Attributes
    // Index dieses Clients in der Spielerliste
    private int myPlayerID = -1;

    [Header("Manager")]
    [SerializeField] private ConnectHandler connectHandler;
    [SerializeField] private LobbyHandler lobbyHandler;
    [SerializeField] private PlayerHandler playerHandler;
    [SerializeField] private BoardHandler boardHandler;
    [SerializeField] private QuestionHandler questionHandler;
    [SerializeField] private AudioHandler audioHandler;
    
    [Header("UI")]
    [SerializeField] private GameObject settingsScreen;
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private GameObject loadingBar;
    [SerializeField] private Slider loadingSlider;
    [SerializeField] private TMP_Text loadingText;

    // Host UI
    [SerializeField] private GameObject host_lobbyPanel;
    [SerializeField] private GameObject host_boardPanel;
    [SerializeField] private GameObject host_questionPanel;
    [SerializeField] private GameObject host_duelPanel;
    [SerializeField] private GameObject host_playerPanel;
    [SerializeField] private GameObject host_doppelt;
    [SerializeField] private GameObject host_endPanel;

    // Client UI
    [SerializeField] private GameObject client_lobbyPanel;
    [SerializeField] private GameObject client_boardPanel;
    [SerializeField] private GameObject client_questionPanel;
    [SerializeField] private GameObject client_duelPanel;
    [SerializeField] private GameObject client_playerPanel;
    [SerializeField] private GameObject client_doppelt;
    [SerializeField] private GameObject client_endPanel;

    /// <summary>
    /// The four board colors below are only defaults: StartGameRPC and GiveInfoTRPC overwrite them
    /// from the board's RGB arrays; team colors are looked up by player index.
    /// </summary>
    [Header("Colors")]
    [SerializeField] private Color[] teamColors;
    [SerializeField] private Color buzzerDeactive;
    [SerializeField] private Color buzzerReady;
    [SerializeField] private Color buzzerPressed;
    [SerializeField] private Color headerColor;
    [SerializeField] private Color questionColor;
    [SerializeField] private Color bonusQuestionColor;
    [SerializeField] private Color deactiveColor;

    // Board Informationen
    private BoardData curBoard;

    // gameProgress
    private bool gameHasStarted;
    private bool isTeamMode;

    private List<Player> players = new List<Player>();
    /// <summary>
    /// Kept in step with players.Count by AddNewPlayer and RemovePlayer; StartGameRPC, GetInfoCMD
    /// and the ready count read this value instead of the list.
    /// </summary>
    private int playerAnzahl;

    /// <summary>
    /// Number of pending loading requests; the loading screen is hidden only when this drops back
    /// to zero.
    /// </summary>
    private int isLoading;
    /// <summary>
    /// Server-side count of SendReadyCMD calls in the current ready round, reset to zero when the
    /// round completes.
    /// </summary>
    private int ready;

    /// <summary>
    /// When true, the next StartGameRPC keeps points and jokers and the host lobby hides its
    /// settings; StartGameRPC clears it again.
    /// </summary>
    private bool anotherBoard;
    #endregion

    #region Getter/Setter

    public Color GetTeamColor(int _idx) => teamColors[_idx];
    public Color GetBuzzerDeactiveColor() => buzzerDeactive;
    public Color GetBuzzerReadyColor() => buzzerReady;
    public Color GetBuzzerPressedColor() => buzzerPressed;
    public Color GetHeaderColor() => headerColor;
    public Color GetQuestionColor() => questionColor;
    public Color GetBonusQuestionColor() => bonusQuestionColor;
    public Color GetDeactiveColor() => deactiveColor;

    /// <summary>
    /// diese ID ist der Index dieses Clients in der Spielerliste
    /// </summary>
    public int GetMyId() => myPlayerID;
    public void SetMyId(int _myId) => myPlayerID = _myId;

    public int GetPlayerAnzahl() => playerAnzahl;

    public int[] GetPlayerJoker(int _idx) => players[_idx].GetJoker();

    /// <summary>
    /// einen Joker ändern, der vom team in index verwendet wurde
    /// [0] = Timer; [1] = Fifty; [2] = Pass; [3] = Duell; [4] = Doppelt
    /// </summary>
    /// <param name="_idx"></param>
    /// <param name="_joker"></param>
    /// <param name="_anz"></param>
    public void SetPlayerJoker(int _idx, int _joker, int _anz)
    {
        // Reads the team's joker counts, writes the new count into slot _joker and stores the
        // array back; for example _joker 2 and _anz 0 sets that team's pass jokers to zero.
        int[] jokers = players[_idx].GetJoker();
        jokers[_joker] = _anz;
        players[_idx].SetJoker(jokers);
    }
    public int GetPlayerPunkte(int _idx) => players[_idx].GetPunkte();

    public int[] GetAllPlayerPunkte()
    {
        int[] punkte = new int[players.Count];
        for (int i = 0; i < punkte.Length; i++)
        {
            punkte[i] = players[i].GetPunkte();
        }
        return punkte;
    }

    /// <summary>
    /// fügt einem spieler mehr Punkte bzw weniger Punkte hinzu
    /// </summary>
    public int AddPlayerPunkte(int _idx, int _punkte)
    {
        // Returns the new total after the change, so callers can broadcast it, for example through
        // PunkteChangedRPC.
        players[_idx].AddPunkte(_punkte);
        return GetPlayerPunkte(_idx);
    }

    public BoardData GetBoard() => curBoard;
    /// <summary>
    /// Point values are stored column by column in one flat array: with 5 rows, column 2, row 1
    /// reads index 2 * 5 + 1 = 11.
    /// </summary>
    public int GetQuestionWert(int _col, int _row) => curBoard.punkte[_col * curBoard.rows + _row];

    public bool HasGameStarted() => gameHasStarted;
    public void SetGameStarted(bool _started = false) => gameHasStarted = _started;
    public bool IsTeamMode() => isTeamMode;
    public void SetTeamMode(bool _isTeam) => isTeamMode = _isTeam;
    public string GetCategorieName(int _idx) => curBoard.categorieNames[_idx];
    public void AddNewPlayer(string _name)
    {
        players.Add(new Player(_name, 0));
        playerAnzahl++;
    }

    public string GetBoardName()
    {
        // Before any board has been loaded an empty name is returned instead of dereferencing
        // null.
        if (curBoard == null) return "";
        return curBoard.boardName;
    }

    public string[] GetPlayerNames()
    {
        string[] names = new string[players.Count];
        for (int i = 0; i < names.Length; i++)
        {
            names[i] = players[i].GetName();
        }
        return names;
    }
    public string GetPlayerName(int _idx) => players[_idx].GetName();

    public void RemovePlayer(int _idx)
    {
        // Later entries shift down one place, so the own index must shift with them: with
        // myPlayerID 3, removing index 1 leaves it at 2; removing a lower or equal index does not
        // change it.
        playerAnzahl--;
        players.RemoveAt(_idx);
        if (myPlayerID > _idx) myPlayerID--;
    }

    public void SetAnotherBoard() => anotherBoard = true;
    #endregion

    private void Start()
    {
        // The game always begins in the lobby view; the lobby handler is started only after the
        // panels have been switched.
        gameHasStarted = false;
        SwitchLobbyPanel(true);
        lobbyHandler.StartUp();
    }

    #region Funktions

    /// <summary>
    /// RPC um die Ladescreens zu aktivieren bzw zu deaktivieren
    /// </summary>
    /// <param name="_loading"></param>
    [ClientRpc]
    public void LoadRpc(bool _loading)
    {
        // Only pure clients react; on the host the RPC returns before touching the loading
        // counter.
        if (isServer) return;

        ShowLoading(_loading);
    }

    /// <summary>
    /// zeigt/versteckt den Ladescreen
    /// </summary>
    public void ShowLoading(bool _loading)
    {
        // Example: two calls with true and one with false leave isLoading at 1, so the screen
        // stays; the second false brings it to 0 and hides it.
        if (_loading) isLoading++;
        else
        {
            isLoading--;
            if (isLoading > 0) return;
        }

        loadingScreen.SetActive(_loading);
    }

    /// <summary>
    /// zeigt ob man am Laden ist
    /// </summary>
    /// <param name="_show"></param>
    public void ShowLoadingBar(bool _show)
    {
        // Showing or hiding the bar also resets it to 0 and "0%", so each load starts from an
        // empty bar.
        loadingBar.SetActive(_show);
        loadingSlider.value = 0;
        loadingText.text = "0%";
    }
    /// <summary>
    /// setzt den Fortschritt beim laden
    /// </summary>
    /// <param name="_percent"></param>
    public void SetLoadingBar(int _percent)
    {
        // The slider takes the raw value, so its range must be set up to match percentages from 0
        // to 100.
        loadingSlider.value = _percent;
        loadingText.text = _percent + "%";
    }

    /// <summary>
    /// tauscht zwei Spieler in der Spielerliste
    /// </summary>
    public void SwitchPlayers(int _p1, int _p2)
    {
        Player temp = players[_p1];
        players[_p1] = players[_p2];
        players[_p2] = temp;

        // The own index follows the own player entry through the swap, so GetMyId still points to
        // the same player afterwards.
        if (myPlayerID == _p1) { myPlayerID = _p2; return; }
        if (myPlayerID == _p2) { myPlayerID = _p1; return; }
    }
    #endregion

    #region RPC

    /// <summary>
    /// handled den Start des Spieles
    /// </summary>
    [Server]
    public void StartGame(string _boardName, int[] _jokers)
    {
        // Besides the Server attribute, this returns when no server is running, and it returns
        // without starting when the player list is empty.
        if (!NetworkServer.active) return;
        if (players.Count < 1) return;

        gameHasStarted = true;

        // Board files are read from the Boards folder under the persistent data path, by the name
        // chosen in the lobby.
        curBoard = BoardSaver.LoadBoard(Application.persistentDataPath + "/Boards/" + _boardName);
        // The server's anotherBoard flag travels with the RPC, so every client decides the same
        // way whether to keep points and jokers.
        StartGameRPC(curBoard, _jokers, anotherBoard);
    }
    [ClientRpc]
    void StartGameRPC(BoardData _currBoard, int[] _joker, bool _anotherBoard)
    {
        // Unity's three-argument Color constructor sets alpha to 1, so board colors are always
        // opaque.
        questionColor = new Color(_currBoard.colorQuestion[0], _currBoard.colorQuestion[1], _currBoard.colorQuestion[2]);
        bonusQuestionColor = new Color(_currBoard.colorDuelQuestion[0], _currBoard.colorDuelQuestion[1], _currBoard.colorDuelQuestion[2]);
        headerColor = new Color(_currBoard.colorHeader[0], _currBoard.colorHeader[1], _currBoard.colorHeader[2]);
        deactiveColor = new Color(_currBoard.colorAnswered[0], _currBoard.colorAnswered[1], _currBoard.colorAnswered[2]);

        // The own index is saved under "myId" in PlayerPrefs so it is still available after this
        // session.
        PlayerPrefs.SetInt("myId", myPlayerID);

        SwitchLobbyPanel(false);

        // Raises the loading counter; a matching ShowLoading(false), such as from ReadyRPC, is
        // needed before the screen disappears.
        ShowLoading(true);
        // A client whose connect handler is not ready leaves the game here instead of joining the
        // board.
        if (!connectHandler.IsReady())
        {
            connectHandler.Leave();
        }

        curBoard = _currBoard;

        // A fresh game gives every player the start jokers and zero points; a follow-up board
        // keeps both.
        if (!_anotherBoard)
        {
            // die jeweiligen Punkte für die Teams zurücksetzen
            for (int i = 0; i < GetPlayerAnzahl(); i++)
            {
                players[i].SetJoker(_joker);
                players[i].SetPunkte(0);
            }
        }
        // Cleared after use so the next start is a fresh game unless SetAnotherBoard is called
        // again.
        anotherBoard = false;
        boardHandler.SetUpBoard(_currBoard);
    }

    /// <summary>
    /// alle Clients bekommen die neuen Punkte des jeweiligen teams
    /// </summary>
    /// <param name="_teamIndex"> for team index</param>
    [ClientRpc]
    public void PunkteChangedRPC(int _teamIndex, int _punkte, int _plus = 0)
    {
        // The sign of _plus picks the sound; zero plays none.
        if (_plus > 0) audioHandler.PlayCorrectSound();
        if (_plus < 0) audioHandler.PlayIncorrectSound();

        // The absolute total is set, not added, so repeated or late RPCs cannot count points
        // twice.
        players[_teamIndex].SetPunkte(_punkte);
        playerHandler.SetPunkteText(_teamIndex, _punkte);
    }
    #endregion

    #region Panel
    /// <summary>
    /// (Client) 
    /// panel wechsel
    /// </summary>
    public void SwitchQuestionPanel(bool _toQuestion)
    {
        // isServer picks the host panel set or the client panel set; the same choice is made in
        // every Switch method below.
        if (isServer)
        {
            host_boardPanel.SetActive(!_toQuestion);
            host_questionPanel.SetActive(_toQuestion);
        }
        else
        {
            client_boardPanel.SetActive(!_toQuestion);
            client_questionPanel.SetActive(_toQuestion);
        }
    }
    /// <summary>
    /// (Client)
    /// panel wechsel
    /// </summary>
    public void SwitchDuelPanel(bool _toDuel)
    {
        if (isServer)
        {
            host_boardPanel.SetActive(!_toDuel);
            host_duelPanel.SetActive(_toDuel);

            // The player panel is hidden during a duel and shown again when returning to the
            // board.
            host_playerPanel.SetActive(!_toDuel);
        }
        else
        {
            client_boardPanel.SetActive(!_toDuel);
            client_duelPanel.SetActive(_toDuel);

            client_playerPanel.SetActive(!_toDuel);
        }
    }
    /// <summary>
    /// (Client)
    /// panel wechsel
    /// </summary>
    public void SwitchLobbyPanel(bool _toLobby)
    {
        if (isServer)
        {
            host_boardPanel.SetActive(!_toLobby);
            host_lobbyPanel.SetActive(_toLobby);

            host_playerPanel.SetActive(!_toLobby);

            host_endPanel.SetActive(!_toLobby);
            // The doppelt panel is hidden on both sides whichever way the switch goes.
            host_doppelt.SetActive(false);

            // Settings are shown in the host lobby only for a fresh game, not while a follow-up
            // board is pending.
            lobbyHandler.ShowSettings(!anotherBoard);
        }
        else
        {
            client_boardPanel.SetActive(!_toLobby);
            client_lobbyPanel.SetActive(_toLobby);

            client_playerPanel.SetActive(!_toLobby);

            client_endPanel.SetActive(false);
            client_doppelt.SetActive(false);
        }
    }
    #endregion

    #region Ready
    /// <summary>
    /// (Client)
    /// </summary>
    public void SendReady()
    {
        SendReadyCMD();
    }

    [Command(requiresAuthority = false)]
    private void SendReadyCMD()
    {
        // (Server)
        ready++;
        // The round completes only when the count exceeds the player count: with 3 players, the
        // fourth call raises ready to 4, resets it and calls ReadyRPC, while the first three only
        // count.
        if (ready > GetPlayerAnzahl())
        {
            ready = 0;
            ReadyRPC();
        }
    }

    [ClientRpc]
    private void ReadyRPC()
    {
        // (Client)
        ShowLoading(false);
    }
    #endregion

    #region Rejoin
    /// <summary>
    /// (Client)
    /// schickt bescheid an den server
    /// </summary>
    public void Rejoin(int _playerId)
    {
        // Raises the loading counter; it is lowered again by RejoinTRPC at the end of the rejoin
        // exchange.
        ShowLoading(true);

        // The index must be set before the request, since the rebuilt player list and the rejoin
        // board depend on it.
        SetMyId(_playerId);
        GetInfoCMD(_playerId);
    }

    /// <summary>
    /// (Server)
    /// sagt dem Client, wo er sich befinden muss
    /// </summary>
    [Command(requiresAuthority = false)]
    private void GetInfoCMD(int _playerId, NetworkConnectionToClient sender = null)
    {
        // The rejoining player's entry among the disconnected players is cleared before the state
        // is gathered.
        connectHandler.RemoveDisconnectedPlayer(_playerId);

        // One joker array per player, in player-list order, so index i matches names and points
        // sent alongside.
        int[][] jokers = new int[GetPlayerAnzahl()][];
        for (int i = 0; i < GetPlayerAnzahl(); i++)
        {
            jokers[i] = GetPlayerJoker(i);
        }
        bool[][] questionAnswered = boardHandler.GetQuestionsAnswered();

        // Mirror fills sender for commands without authority, so the state reply goes only to the
        // requesting client.
        GiveInfoTRPC(sender, GetBoard(), IsTeamMode(), GetPlayerNames(), GetAllPlayerPunkte(),
            jokers, boardHandler.GetCurrentQuestion(), questionAnswered);
    }

    /// <summary>
    /// (Client)
    /// neuer Client muss alle Daten über das Spiel bekommen
    /// </summary>
    [TargetRpc]
    private void GiveInfoTRPC(NetworkConnection target, BoardData _board, bool _team, string[] _playerNames, int[] _playerPunkte, int[][] _jokerAnz, int _question, bool[][] _questionAnswered)
    {
        SwitchLobbyPanel(false);

        curBoard = _board;
        isTeamMode = _team;

        // Players
        for (int i = 0; i < _playerNames.Length; i++)
        {
            // players[i] must be the entry just added, so the list has to be empty when this runs,
            // or points and jokers land on the wrong players.
            AddNewPlayer(_playerNames[i]);
            players[i].SetPunkte(_playerPunkte[i]);
            players[i].SetJoker(_jokerAnz[i]);
        }

        // Board
        questionColor = new Color(curBoard.colorQuestion[0], curBoard.colorQuestion[1], curBoard.colorQuestion[2]);
        bonusQuestionColor = new Color(curBoard.colorDuelQuestion[0], curBoard.colorDuelQuestion[1], curBoard.colorDuelQuestion[2]);
        headerColor = new Color(curBoard.colorHeader[0], curBoard.colorHeader[1], curBoard.colorHeader[2]);
        deactiveColor = new Color(curBoard.colorAnswered[0], curBoard.colorAnswered[1], curBoard.colorAnswered[2]);

        boardHandler.SetUpRejoinBoard(curBoard, _question, _questionAnswered);

        playerHandler.SpawnPlayers();

        // Tells the server that this client has rebuilt its board, which starts the wait for the
        // host's board panel.
        RejoinLoadedCMD();
    }

    [Command(requiresAuthority = false)]
    public void RejoinLoadedCMD(NetworkConnectionToClient sender = null)
    {
        // Runs as a coroutine on the server, since the reply may have to wait several frames.
        StartCoroutine(WaitForRejoinOnBoard(sender));
    }

    IEnumerator WaitForRejoinOnBoard(NetworkConnection target)
    {
        // WaitUntil checks every frame; if the host stays on another panel, the rejoining client
        // keeps its loading screen.
        yield return new WaitUntil(() => host_boardPanel.activeSelf);
        RejoinTRPC(target);
    }

    [TargetRpc]
    public void RejoinTRPC(NetworkConnection target)
    {
        // Lowers the counter raised in Rejoin, which hides the screen if no other load is pending.
        ShowLoading(false);
    }
    #endregion

    #region other

    /// <summary>
    /// Settings in den Lobbys öffnen und schließen bzw deaktivieren
    /// </summary>
    public void OpenSettings()
    {
        // Each call flips the settings screen between shown and hidden.
        settingsScreen.SetActive(!settingsScreen.activeSelf);
    }
    #endregion
}

/*
 * Runs a two-player duel round over Mirror networking. The server-side host picks a saved duel,
 * two players and a stake, then steers the round while ClientRpc calls mirror each step onto the
 * clients' own panel. The expected order is DuelClick, SelectDuel and SelectDuelPlayer, StartDuel,
 * SelectStarter, any number of RevealAnswer calls, then WrongAnswerDuel or DrawDuel, and finally
 * CloseDuel. Each host action updates the host panel and then sends an RPC whose body returns
 * early on the host after any shared work, so host and clients keep separate turn flags that flip
 * in the same steps. An optional countdown runs on every machine and, when forced, can end the
 * duel on the server.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.IO;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DuelHandler : NetworkBehaviour
{
    [Header("Manager")]
    [SerializeField]
    GameHandler gameHandler = null;
    [SerializeField]
    BoardHandler boardHandler = null;
    [SerializeField]
    AudioHandler audioHandler = null;

    [Header("Host")]
    [SerializeField]
    GameObject settingsPanel = null, playPanel = null;

    [Header("Settings")]
    [SerializeField]
    GameObject duelPrefab = null; [SerializeField] Transform duelHolder = null;
    [SerializeField]
    GameObject playerPrefab = null; [SerializeField] Transform playerHolder = null;
    [SerializeField]
    GameObject selectedPlayerPrefab = null; [SerializeField] Transform selectedPlayerHolder = null;
    [SerializeField]
    TMP_InputField einsatzInput = null;
    [SerializeField]
    TMP_Text nameTxt = null;

    [Header("Play Panel")]
    [SerializeField]
    TMP_Text host_Question = null;
    [SerializeField]
    GameObject host_AnswerPrefab = null; [SerializeField] Transform host_AnswerHolder = null;
    [SerializeField]
    TMP_Text host_PlayerLinksTxt= null, host_PlayerRechtsTxt= null;
    [SerializeField]
    Image host_PlayerLinks = null, host_PlayerRechts = null;
    [SerializeField]
    GameObject selectStarterBtnLinks = null, selectStarterBtnRechts = null, wrongAnswerDuelBtn = null, closeDuelBtn = null;

    [Header("Timer")]
    [SerializeField]
    TMP_InputField customTimerInput = null;
    [SerializeField]
    Slider host_TimerSlider = null;
    [SerializeField]
    TMP_Text host_TimerText = null;

    [Header("Client")]
    [SerializeField]
    TMP_Text client_Question = null;
    [SerializeField]
    GameObject client_AnswerPrefab = null; [SerializeField] Transform client_AnswerHolder = null;
    [SerializeField]
    TMP_Text client_PlayerLinksTxt = null, client_PlayerRechtsTxt = null;
    [SerializeField]
    Image client_PlayerLinks = null, client_PlayerRechts = null;

    [Header("Timer")]
    [SerializeField]
    Slider client_TimerSlider = null;
    [SerializeField]
    TMP_Text client_TimerText = null;




    /// <summary>
    /// Set from the saved file on the host and from the RPC argument on clients, so both can read
    /// the question and phrases.
    /// </summary>
    Duel curDuel;
    /// <summary>
    /// Client-only answer slots, one per phrase, kept so the next duel can destroy them and reveals
    /// can fill them by index.
    /// </summary>
    List<TMP_Text> duelAntwortListe = new List<TMP_Text>();

    /// <summary>
    /// Index of the chosen duel file; -1 means none is picked yet, which StartDuel refuses.
    /// </summary>
    int choosenDuel;
    /// <summary>
    /// Holds at most two player indexes: slot 0 shows on the Links side and slot 1 on the Rechts
    /// side.
    /// </summary>
    List<int> choosenDuelPlayers;
    List<PlayerDuellItemScript> playerDuelSelected;
    int duelEinsatz;
    /// <summary>
    /// True while the player in slot 0 has the turn; each machine keeps its own copy, set by the
    /// starter choice and flipped on every reveal before the duel ends.
    /// </summary>
    bool linksAmZug;
    /// <summary>
    /// Set through the RPCs, which also run on the host, so the server-side checks in RevealAnswer
    /// see the same value as clients.
    /// </summary>
    bool duelOver;

    Coroutine curTimer;
    /// <summary>
    /// When true, a countdown that reaches zero counts as a wrong answer for the player whose turn
    /// it is.
    /// </summary>
    bool timerForce = false;
    /// <summary>
    /// Must run before any selection or StartDuel call, because it creates the selection lists and
    /// resets the chosen duel to -1.
    /// </summary>
    [Server]
    public void DuelClick()
    {
        choosenDuel = -1;
        choosenDuelPlayers = new List<int>();
        playerDuelSelected = new List<PlayerDuellItemScript>();

        //Liste des aktuellen Boards und der Spieler im Spiel
        for (int i = 0; i < duelHolder.childCount; i++)
        {
            // Unity defers Destroy to the end of the frame, so childCount stays fixed and
            // GetChild(i) walks every old entry.
            Destroy(duelHolder.GetChild(i).gameObject);
        }
        // The file count only fixes how many entries to list; each entry is then loaded by its
        // position through BoardSaver.
        string[] duelPaths = Directory.GetFiles(Application.persistentDataPath + "/Boards/" + gameHandler.GetBoardName() + "/Duels");
        for (int i = 0; i < duelPaths.Length; i++)
        {
            Duel saveDuel = BoardSaver.LoadDuelFromIndex(i);
            // The label joins the category name of the duel's column with the question value at
            // its column and row.
            Instantiate(duelPrefab, duelHolder).GetComponent<DuelItemScript>().StartUp(i, gameHandler.GetCategorieName(saveDuel.collum) + ": " + gameHandler.GetQuestionWert(saveDuel.collum, saveDuel.row).ToString(), this);
        }


        for (int i = 0; i < playerHolder.childCount; i++)
        {
            Destroy(playerHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < gameHandler.GetPlayerAnzahl(); i++)
        {
            Instantiate(playerPrefab, playerHolder).GetComponent<PlayerDuellItemScript>().StartUp(i, gameHandler.GetPlayerName(i), this);
        }

        for (int i = 0; i < selectedPlayerHolder.childCount; i++)
        {
            Destroy(selectedPlayerHolder.GetChild(i).gameObject);
        }

        playPanel.SetActive(false);
        settingsPanel.SetActive(true);
        gameHandler.SwitchDuelPanel(true);
    }
    [Server]
    public void SelectDuel(int _duel, string _name)
    {
        choosenDuel = _duel;
        nameTxt.text = _name;
    }

    /// <summary>
    /// Ignores a player who is already chosen; when two are chosen, the oldest is dropped first, so
    /// picking A, B, then C leaves B and C.
    /// </summary>
    [Server]
    public void SelectDuelPlayer(int _player)
    {
        if (choosenDuelPlayers.Contains(_player)) return;
        if(choosenDuelPlayers.Count > 1)
        {
            Destroy(playerDuelSelected[0].gameObject);
            playerDuelSelected.RemoveAt(0);
            choosenDuelPlayers.RemoveAt(0);
        }
        choosenDuelPlayers.Add(_player);
        PlayerDuellItemScript item = Instantiate(selectedPlayerPrefab, selectedPlayerHolder).GetComponent<PlayerDuellItemScript>();
        item.StartUp(_player, gameHandler.GetPlayerName(_player), this);
        playerDuelSelected.Add(item);
    }

    /// <summary>
    /// Does nothing until a duel and two players are chosen and the stake is a nonzero integer.
    /// </summary>
    [Server]
    public void StartDuel()
    {
        if (choosenDuel < 0 || choosenDuelPlayers.Count < 2) return;
        // Negative input counts by its absolute value, so "-50" gives a stake of 50; text that is
        // not a number gives 0, which stops the start.
        duelEinsatz = int.TryParse(einsatzInput.text, out int _einsatz) ? Mathf.Abs(_einsatz) : 0;
        if (duelEinsatz == 0) return;

        for (int i = 0; i < host_AnswerHolder.childCount; i++)
        {
            Destroy(host_AnswerHolder.GetChild(i).gameObject);
        }
        curDuel = BoardSaver.LoadDuelFromIndex(choosenDuel);

        host_Question.text = curDuel.question;
        for (int i = 0; i < curDuel.phrases.Length; i++)
        {
            Instantiate(host_AnswerPrefab, host_AnswerHolder).GetComponent<DuelAntwortItemScript>().StartUp(i, curDuel.phrases[i], this);
        }

        host_PlayerLinks.color = gameHandler.GetBuzzerDeactiveColor();
        host_PlayerRechts.color = gameHandler.GetBuzzerDeactiveColor();

        host_PlayerLinksTxt.text = gameHandler.GetPlayerName(choosenDuelPlayers[0]);
        host_PlayerRechtsTxt.text = gameHandler.GetPlayerName(choosenDuelPlayers[1]);

        selectStarterBtnLinks.SetActive(true);
        selectStarterBtnRechts.SetActive(true);
        wrongAnswerDuelBtn.SetActive(true);
        closeDuelBtn.SetActive(false);

        settingsPanel.SetActive(false);
        playPanel.SetActive(true);

        // The host panel is fully set up here, and the RPC sends the duel data so clients need no
        // access to the board files.
        StartDuelRPC(curDuel, choosenDuelPlayers[0], choosenDuelPlayers[1]);
    }

    [ClientRpc]
    void StartDuelRPC(Duel _duel, int _player1, int _player2)
    {
        // Reset before the host check so the host's copy of duelOver is cleared as well.
        duelOver = false;
        if (isServer) return;
        curDuel = _duel;
        client_PlayerLinks.color = gameHandler.GetBuzzerDeactiveColor();
        client_PlayerRechts.color = gameHandler.GetBuzzerDeactiveColor();

        client_PlayerLinksTxt.text = gameHandler.GetPlayerName(_player1);
        client_PlayerRechtsTxt.text = gameHandler.GetPlayerName(_player2);

        for (int i = 0; i < duelAntwortListe.Count; i++)
        {
            Destroy(duelAntwortListe[i].gameObject);
        }

        duelAntwortListe = new List<TMP_Text>();

        client_Question.text = curDuel.question;
        for (int i = 0; i < curDuel.phrases.Length; i++)
        {
            // Slots are made without phrase text, so answers stay hidden until RevealAnswerRPC
            // fills them.
            duelAntwortListe.Add(Instantiate(client_AnswerPrefab, client_AnswerHolder).GetComponent<TMP_Text>());
        }

        gameHandler.SwitchDuelPanel(true);
    }

    /// <summary>
    /// Both starter buttons hide after one choice, so the turn can only change afterwards through
    /// reveals.
    /// </summary>
    [Server]
    public void SelectStarter(bool _links)
    {
        linksAmZug = _links;
        host_PlayerLinks.color = _links ? gameHandler.GetBuzzerReadyColor() : gameHandler.GetBuzzerDeactiveColor();
        host_PlayerRechts.color = _links ? gameHandler.GetBuzzerDeactiveColor() : gameHandler.GetBuzzerReadyColor();

        selectStarterBtnLinks.SetActive(false);
        selectStarterBtnRechts.SetActive(false);
        SelectStarterRPC(_links);
    }

    [ClientRpc]
    void SelectStarterRPC(bool _links)
    {
        if (isServer) return;
        linksAmZug = _links;
        client_PlayerLinks.color = _links ? gameHandler.GetBuzzerReadyColor() : gameHandler.GetBuzzerDeactiveColor();
        client_PlayerRechts.color = _links ? gameHandler.GetBuzzerDeactiveColor() : gameHandler.GetBuzzerReadyColor();
    }

    /// <summary>
    /// A reveal before the end counts as a correct answer and hands the turn to the other player;
    /// after the end, remaining answers can be shown without touching the turn.
    /// </summary>
    [Server]
    public void RevealAnswer(int _index)
    {
        if (!duelOver)
        {
            linksAmZug = !linksAmZug;
            host_PlayerLinks.color = linksAmZug ? gameHandler.GetBuzzerReadyColor() : gameHandler.GetBuzzerDeactiveColor();
            host_PlayerRechts.color = linksAmZug ? gameHandler.GetBuzzerDeactiveColor() : gameHandler.GetBuzzerReadyColor();
        }

        RevealAnswerRPC(_index);
    }

    [ClientRpc]
    void RevealAnswerRPC(int _index)
    {
        // The sound plays on the host too, because the host runs this RPC before the early return.
        if (!duelOver) audioHandler.PlayCorrectSound();
        if (isServer) return;
        if (!duelOver)
        {
            linksAmZug = !linksAmZug;
            client_PlayerLinks.color = linksAmZug ? gameHandler.GetBuzzerReadyColor() : gameHandler.GetBuzzerDeactiveColor();
            client_PlayerRechts.color = linksAmZug ? gameHandler.GetBuzzerDeactiveColor() : gameHandler.GetBuzzerReadyColor();
        }

        // Fills the client slot at the same index as the host's answer item.
        duelAntwortListe[_index].text = curDuel.phrases[_index];
    }

    /// <summary>
    /// The player whose turn it is loses the stake and the opponent gains it.
    /// </summary>
    [Server]
    public void WrongAnswerDuel()
    {
        // In team mode two player indexes share one score slot, so player 3 maps to slot 1;
        // otherwise the player index is used directly.
        int team1 = choosenDuelPlayers[0] / (gameHandler.IsTeamMode() ? 2 : 1);
        int team2 = choosenDuelPlayers[1] / (gameHandler.IsTeamMode() ? 2 : 1);

        host_PlayerLinks.color = linksAmZug ? gameHandler.GetBuzzerDeactiveColor() : gameHandler.GetBuzzerPressedColor();
        host_PlayerRechts.color = linksAmZug ? gameHandler.GetBuzzerPressedColor() : gameHandler.GetBuzzerDeactiveColor();

        // With a stake of 100 and slot 0 on turn, slot 0's owner gets -100 and slot 1's owner gets
        // +100; if slot 1 is on turn, the signs swap.
        gameHandler.PunkteChangedRPC(team1, gameHandler.GetPlayerPunkte(team1) + (linksAmZug ? -duelEinsatz : duelEinsatz));
        gameHandler.PunkteChangedRPC(team2, gameHandler.GetPlayerPunkte(team2) + (linksAmZug ? duelEinsatz : -duelEinsatz));

        wrongAnswerDuelBtn.SetActive(false);
        closeDuelBtn.SetActive(true);
        // Hiding the wrong-answer button also stops a later timer expiry from resolving the duel a
        // second time.
        WrongAnswerDuelRPC();
    }

    [ClientRpc]
    void WrongAnswerDuelRPC()
    {
        audioHandler.PlayIncorrectSound();
        duelOver = true;
        if (isServer) return;

        client_PlayerLinks.color = linksAmZug ? gameHandler.GetBuzzerDeactiveColor() : gameHandler.GetBuzzerPressedColor();
        client_PlayerRechts.color = linksAmZug ? gameHandler.GetBuzzerPressedColor() : gameHandler.GetBuzzerDeactiveColor();
    }

    /// <summary>
    /// Both sides gain half the stake and the duel ends without changing the turn.
    /// </summary>
    [Server]
    public void DrawDuel()
    {
        host_PlayerLinks.color = gameHandler.GetBuzzerPressedColor();
        host_PlayerRechts.color = gameHandler.GetBuzzerPressedColor();

        int team1 = choosenDuelPlayers[0] / (gameHandler.IsTeamMode() ? 2 : 1);
        int team2 = choosenDuelPlayers[1] / (gameHandler.IsTeamMode() ? 2 : 1);

        // Integer division rounds down, so a stake of 5 gives each side 2.
        gameHandler.PunkteChangedRPC(team1, (gameHandler.GetPlayerPunkte(team1) + duelEinsatz/2));
        gameHandler.PunkteChangedRPC(team2, (gameHandler.GetPlayerPunkte(team2) + duelEinsatz/2));

        wrongAnswerDuelBtn.SetActive(false);
        closeDuelBtn.SetActive(true);
        DrawDuelRPC();
    }

    [ClientRpc]
    void DrawDuelRPC()
    {
        // Set on every machine, including the host, so later reveals no longer flip the turn.
        duelOver = true;
        if (isServer) return;

        client_PlayerLinks.color = gameHandler.GetBuzzerPressedColor();
        client_PlayerRechts.color = gameHandler.GetBuzzerPressedColor();
    }

    [Server]
    public void CloseDuel()
    {
        CloseDuelRPC();   
    }

    /// <summary>
    /// Runs on the host as well, so every panel closes with one call.
    /// </summary>
    [ClientRpc]
    void CloseDuelRPC()
    {
        gameHandler.SwitchDuelPanel(false);
    }

    /// <summary>
    /// A negative time means read the custom input field instead.
    /// </summary>
    [Server]
    public void StartTimer(float _time)
    {
        // A comma is turned into a dot before parsing with invariant culture, so "7,5" gives 7.5;
        // unparsable text starts no timer.
        if (_time < 0 && !float.TryParse(customTimerInput.text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out _time)) return;

        StartTimerRPC(_time);
    }

    [ClientRpc]
    void StartTimerRPC(float _time)
    {
        // Stopping the previous coroutine keeps one countdown per machine.
        if (curTimer != null) StopCoroutine(curTimer);
        curTimer = StartCoroutine(Timer(_time));
    }

    /// <summary>
    /// Counts down by the fixed time step on each fixed update and hides the slider when time runs
    /// out.
    /// </summary>
    IEnumerator Timer(float _time)
    {
        Slider _timerSlider = isServer ? host_TimerSlider : client_TimerSlider;
        TMP_Text _timerText = isServer ? host_TimerText : client_TimerText;

        _timerSlider.gameObject.SetActive(true);
        _timerSlider.maxValue = _time;

        while (_time > 0)
        {
            _timerSlider.value = _time;
            // The text shows whole seconds rounded up, so 4.2 remaining shows "5" and the text
            // never reads 0 while time is left.
            _timerText.text = Mathf.Ceil(_time).ToString();

            yield return new WaitForFixedUpdate();
            _time -= Time.fixedDeltaTime;
        }

        _timerSlider.gameObject.SetActive(false);

        // Only the server acts on expiry; a stopped coroutine never reaches this line.
        if (isServer) TimerOver();
    }

    [Server]
    void TimerOver()
    {
        // Expiry only resolves the duel when forcing is on and the duel is still open, which the
        // visible wrong-answer button marks.
        if (!timerForce || !wrongAnswerDuelBtn.activeSelf) return;

        WrongAnswerDuel();
    }

    [Server]
    public void StopTimer()
    {
        StopTimerRpc();    
    }

    /// <summary>
    /// Hides the slider as well, since a stopped coroutine never reaches its own hide step.
    /// </summary>
    [ClientRpc]
    void StopTimerRpc()
    {
        if (curTimer == null) return;
        StopCoroutine(curTimer);
        (isServer ? host_TimerSlider : client_TimerSlider).gameObject.SetActive(false);
    }

    /// <summary>
    /// Only read at expiry, so toggling during a countdown affects that countdown.
    /// </summary>
    [Server]
    public void ForceTimerToggle(bool _on)
    {
        timerForce = _on;
    }
}

/*
 * Keeps the in-game row of player items. SpawnPlayers rebuilds the row from gameHandler and has to
 * run first, since every other method indexes playerItemScripts. Solo mode has one item per
 * player; team mode has one item per pair of consecutive players, so player p maps to item p / 2
 * and seat p % 2 inside it. The other methods recolour items to show turns and buzzer state, fill
 * in guess answers, relay partner messages through a server Command and a ClientRpc, and pass
 * joker and score changes to clients.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class PlayerHandler : NetworkBehaviour {
    public static PlayerHandler Instance;
    [Header("Manager")]
    [SerializeField] private GameHandler gameHandler;
    [Header("Host")]
    [SerializeField] private Transform host_PlayerHolder;
    [SerializeField] private GameObject host_PlayerPrefab;
    [SerializeField] private GameObject host_TeamPrefab;
    [Header("Client")]
    [SerializeField] private Transform client_PlayerHolder;
    [SerializeField] private GameObject client_PlayerPrefab;
    [SerializeField] private GameObject client_TeamPrefab;
    private List<PlayerItemScript> playerItemScripts;

    private void Awake() {
        if(Instance == null) {
            Instance = this;
        }
    }

    public void SpawnPlayers() {
        Transform holder = isServer ? host_PlayerHolder : client_PlayerHolder;
        GameObject prefab = isServer ? host_PlayerPrefab : client_PlayerPrefab;
        GameObject teamPrefab = isServer ? host_TeamPrefab : client_TeamPrefab;

        for(int i = 0; i < holder.childCount; i++) {
            Destroy(holder.GetChild(i).gameObject);
        }
        playerItemScripts = new List<PlayerItemScript>();
        for(int i = 0; i < gameHandler.GetPlayerAnzahl(); i++) {
            PlayerItemScript temp = Instantiate(gameHandler.IsTeamMode() ? teamPrefab : prefab, holder).GetComponent<PlayerItemScript>();
            if(!gameHandler.IsTeamMode()) {
                temp.StartUpSolo(isServer, i, gameHandler.GetPlayerName(i), gameHandler.GetPlayerJoker(i), gameHandler.GetPlayerPunkte(i), gameHandler.GetBuzzerDeactiveColor());
            } else {
                string[] names = new string[] { gameHandler.GetPlayerName(i), "" };
                // An odd player count leaves the last team with an empty second name.
                if(gameHandler.GetPlayerAnzahl() > i + 1) {
                    names[1] = gameHandler.GetPlayerName(i + 1);
                }
                temp.StartUpTeam(isServer, gameHandler.GetMyId(), i / 2, names, gameHandler.GetPlayerJoker(i / 2), gameHandler.GetPlayerPunkte(i / 2), gameHandler.GetBuzzerDeactiveColor());
                // Together with the loop's own increment this steps i by 2, so team items are
                // built for i = 0, 2, 4 with team index i / 2; for example, 5 players give 3
                // items.
                i++;
            }
            playerItemScripts.Add(temp);
        }
    }

    public void ChangeJoker(int _playerIndex, int _jokerIndex, int _anz) {
        JokerChangedRPC(_playerIndex, _jokerIndex, _anz);
    }

    /// <summary>
    /// Runs on host and clients, updating both the item display and each side's copy of
    /// gameHandler.
    /// </summary>
    [ClientRpc]
    private void JokerChangedRPC(int _playerIndex, int _jokerIndex, int _anz) {
        playerItemScripts[_playerIndex].SetJokerAnzahl(isServer, _jokerIndex, _anz);
        gameHandler.SetPlayerJoker(_playerIndex, _jokerIndex, _anz);
    }

    public void ShowTurn(int _itemIndex) {
        for(int i = 0; i < playerItemScripts.Count; i++) {
            playerItemScripts[i].SetBackgroundColor(gameHandler.GetBuzzerDeactiveColor(), -1);
        }
        // Every item is reset to the inactive colour first so that only one stays lit. In team
        // mode the argument is a player index: 3 becomes seat 1 of item 1.
        int id = 0;
        if(gameHandler.IsTeamMode()) {
            id = _itemIndex % 2;
            _itemIndex /= 2;
        }

        playerItemScripts[_itemIndex].SetBackgroundColor(gameHandler.GetBuzzerReadyColor(), id);

    }

    public void ResetForNewQuestion(QuestionType _type) {
        // Guess and Map questions open the answer buttons, on the host only.
        bool isSchaetzFrage = _type == QuestionType.Guess || _type == QuestionType.Map;
        for(int i = 0; i < playerItemScripts.Count; i++) {
            playerItemScripts[i].SetSchaetzAntwort("");
            if(isServer) {
                playerItemScripts[i].OpenSchaetzBtns(isSchaetzFrage);
            }
        }
    }

    public void QuestionActive(QuestionType _type) {
        bool isMulti = _type == QuestionType.Map;
        for(int i = 0; i < playerItemScripts.Count; i++) {
            // Map questions colour each item with its own team colour; other types use the ready
            // colour.
            playerItemScripts[i].SetBackgroundColor(isMulti ? gameHandler.GetTeamColor(i) : gameHandler.GetBuzzerReadyColor(), -1);
        }
    }

    public void DeactivateBuzzer() {
        for(int i = 0; i < playerItemScripts.Count; i++) {
            playerItemScripts[i].SetBackgroundColor(gameHandler.GetBuzzerDeactiveColor(), -1);
        }
    }

    public void PlayerBuzzered(int _player) {
        DeactivateBuzzer();
        LockPlayerBuzzer(_player, false);
    }

    /// <summary>
    /// _lock true greys out the player's buzzer and false shows it as ready; team mode colours only
    /// seat p % 2 of item p / 2.
    /// </summary>
    public void LockPlayerBuzzer(int _player, bool _lock) {
        if(gameHandler.IsTeamMode()) {
            playerItemScripts[_player / 2].SetBackgroundColor(_lock ? gameHandler.GetBuzzerDeactiveColor() : gameHandler.GetBuzzerReadyColor(), _player % 2);

        } else {
            playerItemScripts[_player].SetBackgroundColor(_lock ? gameHandler.GetBuzzerDeactiveColor() : gameHandler.GetBuzzerReadyColor(), -1);
        }
    }


    public int GetAnzahlItems() { return playerItemScripts.Count; }

    public void SetSchaetzAntwort(int _player, string _antwort) {
        if(gameHandler.IsTeamMode()) {
            _player /= 2;
        }
        playerItemScripts[_player].SetSchaetzAntwort(_antwort);
    }
    /// <summary>
    /// Takes an item index directly, not a player index, unlike SetSchaetzAntwort.
    /// </summary>
    public string GetSchaetzAntwort(int _player) {
        return playerItemScripts[_player].GetSchaetzAntwort();
    }

    public void ChangeMsgInput(string _msg) {
        ChangeMsgInputCMD(gameHandler.GetMyId(), _msg);
    }

    [Command(requiresAuthority = false)]
    private void ChangeMsgInputCMD(int _playerID, string _msg) {
        // Finds the partner in the same pair: 4 gives 5, and 5 gives 4. The sender's seat,
        // _playerID % 2, is passed along with it.
        int player2 = _playerID - (_playerID % 2) * 2 + 1;
        ChangeMsgInputRPC(player2, _playerID % 2, _msg);
    }

    [ClientRpc]
    private void ChangeMsgInputRPC(int _playerID, int _other, string _msg) {
        // Only the host and the partner's client show the message, in the pair's shared item.
        if(!isServer && _playerID != gameHandler.GetMyId()) {
            return;
        }
        playerItemScripts[_playerID / 2].SetMsg(_other, _msg);
    }

    public void SetPunkteText(int _team, int _punkte) {
        playerItemScripts[_team].SetPunkteText(isServer, _punkte);
    }

    /// <summary>
    /// Server only; the change is passed on to gameHandler.PunkteChangedRPC.
    /// </summary>
    [Server]
    public void PunkteChanged(int _playerIndex, int _punkte) {
        gameHandler.PunkteChangedRPC(_playerIndex, _punkte);
    }
}

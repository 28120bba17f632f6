/*
 * Score card for one player or for a two-player team, filled through StartUpSolo or StartUpTeam.
 * The host sees editable points and joker inputs whose changes are sent to PlayerHandler. Clients
 * see read-only text and joker icons that show only while a count is above zero. itemIndex holds
 * the player index in solo mode and the team index in team mode, and the buttons pass it to
 * PlayerHandler, QuestionHandler and LobbyHandler.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerItemScript : MonoBehaviour
{
    [SerializeField] private Image[] backgrounds;
    [SerializeField] private TMP_Text[] nameTexts;
    [SerializeField] private TMP_InputField[] msgInputs;
    [SerializeField] private TMP_Text[] msgs;

    [SerializeField] private TMP_Text client_PunkteTxt;
    [SerializeField] private TMP_InputField host_PunkteInput;
    [SerializeField] private GameObject host_GivePointsBtn;
    [SerializeField] private GameObject host_ShowAnswerBtn;
    [SerializeField] private TMP_Text schaetzAntwort;

    [SerializeField] private GameObject[] client_Joker;
    [SerializeField] private TMP_Text[] client_JokerAnz;
    [SerializeField] private TMP_InputField[] host_JokerAnz;

    /// <summary>
    /// Decides whether the second name, background and message slots are used.
    /// </summary>
    bool isTeam;
    int itemIndex;

    #region StartUp - First insert
    /// <summary>
    /// Lobby variant: sets only the name and index and leaves isTeam false.
    /// </summary>
    public void StartUp(string _playerName, int _playerId)
    {
        nameTexts[0].text = _playerName;
        itemIndex = _playerId;
    }

    public void StartUpSolo(bool _server, int _playerIndex, string _playerName, int[] _joker, int _punkte, Color _deactiveColor)
    {
        isTeam = false;

        itemIndex = _playerIndex;
        nameTexts[0].text = _playerName;

        backgrounds[0].color = _deactiveColor;

        StartUpBoth(_server, _joker, _punkte);
    }

    public void StartUpTeam(bool _server, int _myIndex, int _teamIndex, string[] _playerNames, int[] _joker, int _punkte, Color _deactiveColor)
    {
        isTeam = true;
        // Team t holds players 2t and 2t+1, so a client with index 5 belongs to team 2 and gets
        // message input 5 % 2 = 1. The host gets no message input.
        itemIndex = _teamIndex;

        //1/2 msgInputs activien je nach indexpos
        if (!_server && _myIndex / 2 == _teamIndex) msgInputs[_myIndex % 2].gameObject.SetActive(true);

        nameTexts[0].text = _playerNames[0];
        nameTexts[1].text = _playerNames[1];

        backgrounds[0].color = _deactiveColor;
        backgrounds[1].color = _deactiveColor;

        StartUpBoth(_server, _joker, _punkte);
    }

    /// <summary>
    /// _joker must have no more entries than the joker arrays. On clients, a joker with count 0
    /// keeps whatever active state it already had.
    /// </summary>
    void StartUpBoth(bool _server, int[] _joker, int _punkte)
    {
        //local
        if (_server)
        {
            host_PunkteInput.text = _punkte.ToString();
            for (int _j = 0; _j < _joker.Length; _j++)
            {
                host_JokerAnz[_j].text = _joker[_j].ToString();
            }
        }
        //lokal
        else
        {
            client_PunkteTxt.text = _punkte.ToString();
            for (int _j = 0; _j < _joker.Length; _j++)
            {
                if (_joker[_j] > 0)
                {
                    client_Joker[_j].SetActive(true);
                    client_JokerAnz[_j].text = _joker[_j] + "x";
                }
            }
        }
    }
    #endregion

    #region During game messages
    public void SetNameText(string _nameText, int _idx = 0)
    {
        nameTexts[_idx].text = _nameText;
    }
    public void SetJokerAnzahl(bool _host, int _joker, int _anzahl)
    {
        if (_host) host_JokerAnz[_joker].text = _anzahl.ToString();
        else
        {
            // Unlike StartUpBoth, this also hides a joker whose count drops to 0.
            client_Joker[_joker].SetActive(_anzahl > 0);
            client_JokerAnz[_joker].text = _anzahl + "x";
        }
    }
    public void SetSchaetzAntwort(string _antwort)
    {
        schaetzAntwort.text = _antwort;
    }

    public string GetSchaetzAntwort()
    {
        return schaetzAntwort.text;
    }

    /// <summary>
    /// With the default -1, both backgrounds of a team change together; a given index changes only
    /// that member's background.
    /// </summary>
    public void SetBackgroundColor(Color _color, int _index = -1)
    {
        //wenn kane idx angegeben wurde oder eh kein team ist denne nur den ersten
        if (_index > -1) backgrounds[_index].color = _color;
        else
        {
            backgrounds[0].color = _color;
            if(isTeam)
                backgrounds[1].color = _color;
        }
    }
    #endregion

    #region Messages
    public void SetMsg(int _side, string _msg)
    {
        msgs[_side].text = _msg;
    }

    public void SetPunkteText(bool _host, int _punkte)
    {
        //local
        if (_host) host_PunkteInput.text = _punkte.ToString();
        //lokal
        else client_PunkteTxt.text = _punkte.ToString();
    }
    #endregion

    #region NetworkCommands
    public void MsgInputChanged(string _msg)
    {
        PlayerHandler.Instance.ChangeMsgInput(_msg);
    }

    public void PunkteInputChanged()
    {
        // Text that does not parse sends no update.
        if (int.TryParse(host_PunkteInput.text, out int _punkte)) PlayerHandler.Instance.PunkteChanged(itemIndex, _punkte);
    }
    public void LockBuzzer(int _team = 0)
    {
        // Turns the card into a player index: in team mode, team 1 with _team 1 gives 1*2+1 = 3;
        // in solo mode itemIndex is used as it is.
        int _index = isTeam ? itemIndex * 2 + _team : itemIndex;
        QuestionHandler.Instance.LockBuzzer(_index);
    }
    public void GivePoints()
    {
        QuestionHandler.Instance.GivePoints(itemIndex);
    }
    public void JokerInputChanged(int _index)
    {
        // _index picks the joker slot; text that does not parse is ignored.
        if (int.TryParse(host_JokerAnz[_index].text, out int _anzahl)) PlayerHandler.Instance.ChangeJoker(itemIndex, _index, _anzahl);
    }

    /// <summary>
    /// Closing also clears the shown estimate, so the next question starts blank.
    /// </summary>
    public void OpenSchaetzBtns(bool _open)
    {
        host_GivePointsBtn.SetActive(_open);
        host_ShowAnswerBtn.SetActive(_open);
        if (!_open) schaetzAntwort.text = "";
    }
    public void ShowAnswer()
    {
        // The button is hidden after use, so each answer is revealed only once.
        QuestionHandler.Instance.RevealPlayerAnswer(itemIndex);
        host_ShowAnswerBtn.SetActive(false);
    }
    #endregion

    #region Lobby
    public void KickPlayer()
    {
        LobbyHandler.Instance.KickPlayer(itemIndex);
    }
    /// <summary>
    /// Passes the button's own _index rather than itemIndex.
    /// </summary>
    public void SwitchClick(int _index)
    {
        LobbyHandler.Instance.SwitchClick(_index);
    }
    #endregion
}

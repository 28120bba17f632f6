/*
 * Button for one player in duel selection; clicking it sends the index given at StartUp to
 * DuelHandler.SelectDuelPlayer.
 */
using TMPro;
using UnityEngine;

public class PlayerDuellItemScript : MonoBehaviour
{
    [SerializeField] private TMP_Text playerName;

    DuelHandler duelHandler;
    int playerIndex;
    public void StartUp(int _idx, string _playerName, DuelHandler _duelHandler)
    {
        playerIndex = _idx;
        playerName.text = _playerName;
        duelHandler = _duelHandler;
    }

    public void ChoosePlayer()
    {
        duelHandler.SelectDuelPlayer(playerIndex);
    }
}

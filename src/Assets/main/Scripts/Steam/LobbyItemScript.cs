/*
 * List entry holding a Steam lobby ID; its button handler joins that lobby through
 * SteamLobby.Instance.
 */
using Steamworks;
using TMPro;
using UnityEngine;

public class LobbyItemScript : MonoBehaviour
{
    public CSteamID lobbyID;
    public TMP_Text nameText;

    public void JoinLobby()
    {
        SteamLobby.Instance.JoinLobby(lobbyID);
    }
}

/*
 * Drives the main menu: it makes sure a Boards folder exists, shows the app version, and starts
 * hosting only when at least one saved board is finished. Lobby browsing is a round trip with
 * SteamLobby. OpenLobbies clears the list and asks SteamLobby for lobbies, and SteamLobby calls
 * DestroyLobbies when the list arrives. It then calls DisplayLobbies once per lobby data update,
 * which adds an entry only for lobbies hosted by a Steam friend. Board import re-saves a chosen
 * folder's board, questions and duels through BoardSaver, and the click handlers at the end have
 * empty bodies.
 */
using AnotherFileBrowser.Windows;
using Steamworks;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenue : MonoBehaviour, IManager
{
    [SerializeField] private GameObject loadingScreen;

    [SerializeField] private GameObject joinPanel;

    [SerializeField] private GameObject settingsScreen;

    [SerializeField] private TMP_Text versionTXT, joinLoading;

    [SerializeField] private GameObject lobbyItemPrefab;

    [SerializeField] private Transform lobbyContainer;

    [SerializeField] private GameObject networkManagerPrefab;

    /// <summary>
    /// Holds the entries created by DisplayLobbies; DestroyLobbies removes exactly these, whereas
    /// OpenLobbies destroys every child of lobbyContainer.
    /// </summary>
    private List<LobbyItemScript> lobbieEntries = new();

    protected Callback<LobbyDataUpdate_t> LobbyDataUpdated;

    private void Awake()
    {
        // Creating the folder on first launch keeps Directory.GetDirectories in HostGame from
        // throwing on a missing path.
        if (!Directory.Exists(Application.persistentDataPath + "/Boards"))
            Directory.CreateDirectory(Application.persistentDataPath + "/Boards");

        versionTXT.text = "Version: " + Application.version;
    }

    public void OpenCreateScene()
    {
        SceneManager.LoadScene(2);
    }

    public void HostGame()
    {
        // Every board folder is scanned; hosting goes ahead only if at least one loads as non-null
        // with finished set, otherwise the method returns with no feedback.
        bool finishedBoard = false;

        string[] boardPaths = Directory.GetDirectories(Application.persistentDataPath + "/Boards");

        foreach (string boardPath in boardPaths)
        {
            BoardData board = BoardSaver.LoadBoard(boardPath);
            if (board != null && board.finished)
            {
                finishedBoard = true;
            }
        }

        if (!finishedBoard)
        {
            return;
        }

        // The loading screen is hidden again only if finding the NetworkManager-tagged object or
        // its SteamLobby throws; otherwise it stays visible.
        loadingScreen.SetActive(true);

        try
        {
            GameObject.FindGameObjectWithTag("NetworkManager").GetComponent<SteamLobby>().HostLobby();
        }
        catch
        {
            loadingScreen.SetActive(false);
        }
    }

    public void OpenLobbies()
    {
        joinPanel.SetActive(true);
        // Unity's Destroy takes effect at the end of the frame, so the children are removed after
        // this method returns.
        for (int i = 0; i < lobbyContainer.childCount; i++)
        {
            Destroy(lobbyContainer.GetChild(i).gameObject);
        }

        lobbieEntries.Clear();

        // This text stays until the first lobby data update reaches DisplayLobbies, which empties
        // it.
        joinLoading.text = "Loading...";
        GameObject.FindGameObjectWithTag("NetworkManager").GetComponent<SteamLobby>().GetLobbiesList();
    }

    /// <summary>
    /// Each call handles one LobbyDataUpdate_t, and only the lobby whose ID matches result is
    /// examined, so the list fills in one lobby per callback. Lobbies without hostName data are
    /// skipped.
    /// </summary>
    public void DisplayLobbies(List<CSteamID> lobbyIDs, LobbyDataUpdate_t result)
    {
        joinLoading.text = "";
        for (int i = 0; i < lobbyIDs.Count; i++)
        {
            if (lobbyIDs[i].m_SteamID == result.m_ulSteamIDLobby)
            {
                string hostName = SteamMatchmaking.GetLobbyData(lobbyIDs[i], "hostName");
                if(string.IsNullOrEmpty(hostName)) { continue; }
                // A lobby is shown only if some friend's current persona name equals the hostName
                // that SteamLobby stored when creating it.
                bool displayLobby = false;
                //Only Display Friends
                for (int j = 0; j < SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagAll); j++)
                {
                    if (SteamFriends.GetFriendPersonaName(SteamFriends.GetFriendByIndex(j, EFriendFlags.k_EFriendFlagAll)) == hostName)
                    {
                        displayLobby = true;
                    }
                }

                if (displayLobby)
                {
                    GameObject lobbyGO = Instantiate(lobbyItemPrefab, lobbyContainer);

                    LobbyItemScript lobbyItem = lobbyGO.GetComponent<LobbyItemScript>();
                    lobbyItem.lobbyID = lobbyIDs[i];
                    lobbyItem.nameText.text = SteamMatchmaking.GetLobbyData(lobbyIDs[i], "name");
                    lobbieEntries.Add(lobbyItem);
                }
            }
        }

        // This check runs on every update, so the message can appear after one callback and be
        // cleared at the top of the next.
        if (lobbyContainer.childCount < 1)
        {
            joinLoading.text = "No Friend Lobbies found...";
        }
    }

    public void DestroyLobbies()
    {
        for (int i = 0; i < lobbieEntries.Count; i++)
        {
            Destroy(lobbieEntries[i].gameObject);
        }

        lobbieEntries.Clear();
    }

    public void CloseLobbyWindow()
    {
        joinPanel.SetActive(false);
    }

    /// <summary>
    /// This only shows the loading screen; SteamLobby.JoinLobby calls it just before asking Steam
    /// to join.
    /// </summary>
    public void JoinLobby()
    {
        loadingScreen.SetActive(true);
    }

    public void UploadBoard()
    {
        BrowserProperties properties = new BrowserProperties();
        properties.filter = "txt files (*.txt)|*.txt|All Files (*.*)|*.*";
        properties.filterIndex = 0;

        // The chosen folder path is handed to LoadBoard from the browser's callback.
        new FileBrowser().OpenFolderBrowser(properties, path =>
        {
            LoadBoard(path);
        });
    }

    /// <summary>
    /// Loads BoardData from the folder, then one question per category and row keyed Q-column-row,
    /// then every file in the Duels subfolder, and writes them all back through BoardSaver. For
    /// example, 3 categories and 5 rows request 15 questions, Q-0-0 to Q-2-4.
    /// </summary>
    private void LoadBoard(string _path)
    {
        BoardData board = BoardSaver.LoadBoard(_path);

        if(board == null) { return; }

        List<Question> questions = new();
        List<Duel> duels = new();

        for (int i = 0;i < board.categorieNames.Length; i++)
        {
            for(int j = 0; j < board.rows; j++)
            {
                questions.Add(BoardSaver.LoadQuestion("Q-"+i+"-"+j));
            }
        }

        // Directory.GetFiles throws if the folder has no Duels subfolder.
        string[] duelPaths = Directory.GetFiles(_path + "/Duels");
        for (int i = 0; i < duelPaths.Length; i++)
        {
            duels.Add(BoardSaver.LoadDuelFromPath(duelPaths[i]));
            // Duel indexes are reassigned from file order, starting at 0.
            duels[i].index = i;
        }

        BoardSaver.SaveBoard(board);
        for (int i = 0; i < questions.Count; i++)
        {
            // Questions that came back null are not saved.
            if (questions[i] != null) BoardSaver.SaveQuestion(questions[i]);
        }

        for (int i = 0; i < duelPaths.Length; i++)
        {
            BoardSaver.SaveDuel(duels[i]);
        }
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void OpenSettings()
    {
        // Toggles visibility, and CloseSettings calls this too, so both buttons flip whatever the
        // current state is.
        settingsScreen.SetActive(!settingsScreen.activeSelf);
    }

    public void CloseSettings()
    {
        OpenSettings();
    }

    #region OnlyNeededInQuizz
    public void QuestionClick(int collum, int row)
    {
    }

    public void CategorieClick(int collum)
    {
    }

    public void BoardClick(string name)
    {
    }

    #endregion OnlyNeededInQuizz
}

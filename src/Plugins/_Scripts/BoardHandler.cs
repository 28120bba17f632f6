/*
 * Builds and tracks a quiz board of category columns and point rows over a Mirror network, with
 * the server driving turns and clients mirroring what is shown. SetUpBoard resets the counters and
 * the answered matrix, then hands off to SetUpRejoinBoard, which rebuilds the grid of header and
 * question buttons; a rejoining client can call SetUpRejoinBoard directly with a question count
 * and answered flags. Button clicks arrive through Click and reach QuestionClick, where only the
 * server opens the question panel. QuestionOpened, QuestionAnswered and QuestionClosed keep the
 * opened count, answered flags and turn in step, and near the board's end the last-round
 * multiplier appears. ShowWinner, CloseBoard and the return methods toggle end panels on the host
 * and relay them to clients by ClientRpc.
 */
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoardHandler : NetworkBehaviour, IClick
{
    [Header("Handler")]
    [SerializeField] private GameHandler gameHandler;
    [SerializeField] private ConnectHandler connectHandler;
    [SerializeField] private PlayerHandler playerHandler;
    [SerializeField] private QuestionHandler questionHandler;

    [Header("Both")]
    [SerializeField] private GameObject boardHeaderPrefab;
    [SerializeField] private GameObject boardQuestionPrefab;

    [Header("Host")]
    [SerializeField] private Transform host_BoardHolder;
    [SerializeField] private GameObject host_MultiImage;
    [SerializeField] private TMP_Text host_MultiText;
    [SerializeField] private GameObject host_WinPanel;
    [SerializeField] private TMP_Text host_winnerText;
    [SerializeField] private TMP_Text host_isWinnerText;

    [SerializeField] private GameObject endBoardPanel;

    [Header("Client")]
    [SerializeField] private Transform client_BoardHolder;
    [SerializeField] private GameObject client_MultiImage;
    [SerializeField] private TMP_Text client_MultiText;
    [SerializeField] private GameObject client_WinPanel;
    [SerializeField] private TMP_Text client_winnerText;
    [SerializeField] private TMP_Text client_isWinnerText;

    /// <summary>
    /// Indexed [column, row] and sized categories by rows; it is reallocated in SetUpBoard and
    /// whenever rejoin flags are supplied.
    /// </summary>
    private bool[,] questionsAnswered;
    /// <summary>
    /// Outer list per column, inner per row, with the same indexing as questionsAnswered so
    /// QuestionClosed can grey out the matching button.
    /// </summary>
    private List<List<BoardButtonScript>> boardButtonScripts;

    private BoardData curBoard;
    /// <summary>
    /// Counts distinct questions opened so far, not answered ones; it is compared with total
    /// questions minus moreForLast to switch on the last-round multiplier.
    /// </summary>
    private int curQuestion;
    /// <summary>
    /// Index of the player whose turn it is, kept between 0 and the player count minus one.
    /// </summary>
    private int curCaller;

    public int GetCurrentQuestion()
    {
        return curQuestion;
    }

    /// <summary>
    /// Converts the 2D matrix into a jagged array with one inner array per category, the shape
    /// SetUpRejoinBoard accepts; with zero categories the result is empty.
    /// </summary>
    public bool[][] GetQuestionsAnswered()
    {
        bool[][] returnArray = new bool[curBoard.categorieNames.Length][];
        for (int i = 0; i < returnArray.Length; i++)
        {
            returnArray[i] = new bool[curBoard.rows];
            for (int j = 0; j < returnArray[0].Length; j++)
            {
                returnArray[i][j] = questionsAnswered[i, j];
            }
        }
        return returnArray;
    }

    /// <summary>
    /// The matrix must be allocated before SetUpRejoinBoard runs, because that call reads
    /// questionsAnswered to colour buttons when no rejoin flags are passed.
    /// </summary>
    public void SetUpBoard(BoardData _board)
    {
        curBoard = _board;
        curQuestion = 0;
        curCaller = 0;

        if (isServer)
        {
            host_MultiImage.SetActive(false);
            host_WinPanel.SetActive(false);
            endBoardPanel.SetActive(false);
        }
        else
        {
            client_MultiImage.SetActive(false);
            client_WinPanel.SetActive(false);
        }
        int collumAmount = _board.categorieNames.Length;
        int rowAmount = _board.rows;
        //the answer bool matrix
        questionsAnswered = new bool[collumAmount, rowAmount];

        //setUp board
        SetUpRejoinBoard(_board, curQuestion, null);

        // Players are spawned and readiness sent only after the grid exists.
        playerHandler.SpawnPlayers();
        gameHandler.ShowLoading(false);
        gameHandler.SendReady();
    }

    /// <summary>
    /// When _questionAnswered is null the existing matrix is kept, so it must already match this
    /// board's categories and rows. The multiplier badge shows once the count reaches total minus
    /// moreForLast: with 5 categories, 5 rows and moreForLast 3 it shows from 22.
    /// </summary>
    public void SetUpRejoinBoard(BoardData _board, int _question, bool[][] _questionAnswered = null)
    {
        curBoard = _board;
        curQuestion = _question;

        int collumAmount = _board.categorieNames.Length;
        int rowAmount = _board.rows;

        if (_questionAnswered != null)
        {
            questionsAnswered = new bool[collumAmount, rowAmount];
            for (int i = 0; i < collumAmount; i++)
            {
                for (int j = 0; j < rowAmount; j++)
                {
                    questionsAnswered[i, j] = _questionAnswered[i][j];
                }
            }
        }

        if (isServer)
        {
            host_MultiImage.SetActive(curQuestion >= collumAmount * rowAmount - curBoard.moreForLast);
        }
        else
        {
            client_MultiImage.SetActive(curQuestion >= collumAmount * rowAmount - curBoard.moreForLast);
        }
        Transform boardHolder = isServer ? host_BoardHolder : client_BoardHolder;

        // Cells split a 1300 by 700 area: 5 columns give 1300 / 5.5 ≈ 236 wide and 5 rows give 700
        // / 6.5 ≈ 108 high. For spacing, Max(columns - 1, 1) keeps a single column from dividing
        // by zero; 5 columns give 1300 / (5.5 * 4 * 2) ≈ 29.5.
        boardHolder.GetComponent<GridLayoutGroup>().cellSize = new Vector2(1300f / (collumAmount + 0.5f), 700f / (rowAmount + 1.5f));
        boardHolder.GetComponent<GridLayoutGroup>().spacing = new Vector2(1300f / ((collumAmount + 0.5f) * Mathf.Max(collumAmount - 1, 1) * 2), 700f / ((rowAmount + 1.5f) * rowAmount * 2));

        //destroy last board
        boardButtonScripts = new List<List<BoardButtonScript>>();

        // Unity's Destroy is deferred to the end of the frame, so childCount does not shrink
        // during this loop and every old child is visited.
        for (int i = 0; i < boardHolder.childCount; i++)
        {
            Destroy(boardHolder.GetChild(i).gameObject);
        }

        //spawn question and header
        for (int j = 0; j < collumAmount; j++)
        {
            boardButtonScripts.Add(new List<BoardButtonScript>());

            HeaderButtonScript hbs = Instantiate(boardHeaderPrefab, boardHolder).GetComponent<HeaderButtonScript>();
            hbs.background.color = gameHandler.GetHeaderColor();
            hbs.nameText.text = _board.categorieNames[j];
            hbs.collum = j;

            for (int i = 0; i < rowAmount; i++)
            {
                BoardButtonScript bbs = Instantiate(boardQuestionPrefab, boardHolder).GetComponent<BoardButtonScript>();
                bbs.StartUp(this, _board.punkte[j * rowAmount + i], gameHandler.GetQuestionColor(), i, j);
                if (questionsAnswered[j, i])
                    bbs.SetColor(gameHandler.GetDeactiveColor());
                boardButtonScripts[j].Add(bbs);
            }
        }
    }

    /// <summary>
    /// Clients ignore clicks; only the server may open a question.
    /// </summary>
    public void QuestionClick(int collum, int row)
    {
        if (!isServer)
            return;
        questionHandler.OpenQuestionPanel(collum, row);
    }

    public void SelectRandomCaller()
    {
        // Unity's integer Random.Range excludes the upper bound, giving 0 to player count minus
        // one.
        curCaller = Random.Range(0, gameHandler.GetPlayerAnzahl());
        CallerChangedRpc(curCaller);
    }

    /// <summary>
    /// Runs on every client, including the host, so each copy records the same caller and
    /// highlights the turn.
    /// </summary>
    [ClientRpc]
    private void CallerChangedRpc(int _caller)
    {
        curCaller = _caller;
        playerHandler.ShowTurn(_caller);
    }

    /// <summary>
    /// Advances the turn with wrap-around: with 3 players, caller 2 moves to 0.
    /// </summary>
    public void SkipTurn()
    {
        curCaller++;
        if (curCaller >= gameHandler.GetPlayerAnzahl())
        {
            curCaller = 0;
        }
    }

    /// <summary>
    /// Reopening an already answered question neither raises the count nor passes the turn. Only
    /// the server advances the turn; clients learn the new caller from the RPC sent in
    /// QuestionClosed.
    /// </summary>
    public void QuestionOpened(int _collum, int _row)
    {
        if (!questionsAnswered[_collum, _row])
        {
            curQuestion++;
            if (isServer)
                SkipTurn();
        }
    }

    /// <summary>
    /// Greys the button only if QuestionAnswered marked it, rebroadcasts the caller from the
    /// server, then shows the multiplier badge once the count reaches the threshold.
    /// </summary>
    public void QuestionClosed(int _collum, int _row)
    {
        if (questionsAnswered[_collum, _row])
        {
            boardButtonScripts[_collum][_row].SetColor(gameHandler.GetDeactiveColor());
        }

        if (isServer)
        {
            CallerChangedRpc(curCaller);
        }

        //ggf Multiplier anzeigen
        if (curQuestion < curBoard.categorieNames.Length * curBoard.rows - curBoard.moreForLast)
            return;
        if (isServer)
        {
            host_MultiImage.SetActive(true);
            host_MultiText.text = "x" + curBoard.lastMultiplier;
            return;
        }
        client_MultiImage.SetActive(true);
        client_MultiText.text = "x" + curBoard.lastMultiplier;
    }

    public void QuestionAnswered(int _collum, int _row)
    {
        questionsAnswered[_collum, _row] = true;
    }

    /// <summary>
    /// Uses a strict threshold: with 25 questions and moreForLast 3 the badge appears after the
    /// 22nd opened question closes, and the multiplier applies from the 23rd question opened.
    /// </summary>
    public float GetMultiplier()
    {
        if (curQuestion <= curBoard.categorieNames.Length * curBoard.rows - curBoard.moreForLast)
            return 1;
        return curBoard.lastMultiplier;
    }

    public float GetStrafeMultiplier()
    {
        return curBoard.strafeMultiplier;
    }

    public void OpenEndBoard()
    {
        endBoardPanel.SetActive(true);
    }

    public void BackToBoard()
    {
        endBoardPanel.SetActive(false);
    }

    /// <summary>
    /// Only the two-argument overload acts, forwarding column and row to QuestionClick.
    /// </summary>
    public void Click(int _info, int clickId = 0)
    {

    }
    public void Click(int _inf1, int _inf2, int clickId = 0)
    {
        QuestionClick(_inf1, _inf2);
    }

    /// <summary>
    /// winnerPoints starts at int.MinValue, so the first entry always takes the lead; with no
    /// players the text stays "Nobody". Ties are joined with " &amp; " and switch to the plural
    /// text.
    /// </summary>
    public void ShowWinner()
    {
        host_WinPanel.SetActive(true);
        endBoardPanel.SetActive(false);

        int winnerPoints = int.MinValue;
        string returnString = "Nobody";
        string isWinnerTxt = "IS THE WINNER";

        if (!gameHandler.IsTeamMode())
        {
            for (int i = 0; i < gameHandler.GetPlayerAnzahl(); i++)
            {
                if (gameHandler.GetPlayerPunkte(i) > winnerPoints)
                {
                    returnString = gameHandler.GetPlayerName(i);
                    isWinnerTxt = "IS THE WINNER";
                    winnerPoints = gameHandler.GetPlayerPunkte(i);
                }
                else if (gameHandler.GetPlayerPunkte(i) == winnerPoints)
                {
                    returnString += " & " + gameHandler.GetPlayerName(i);
                    isWinnerTxt = "ARE THE WINNERS";
                }
            }
        }
        else
        {
            // In team mode team i pairs players 2i and 2i+1, so 5 players form 3 teams and the
            // last holds only player 4; the score is read with the team index i.
            for (int i = 0; i < (gameHandler.GetPlayerAnzahl() + 1) / 2; i++)
            {
                if (gameHandler.GetPlayerPunkte(i) > winnerPoints)
                {
                    if (gameHandler.GetPlayerAnzahl() > i * 2 + 1)
                    {
                        returnString = gameHandler.GetPlayerName(i * 2) + " & " + gameHandler.GetPlayerName(i * 2 + 1);
                        isWinnerTxt = "ARE THE WINNERS";
                    }
                    else
                    {
                        returnString = gameHandler.GetPlayerName(i * 2);
                        isWinnerTxt = "IS THE WINNER";
                    }

                    winnerPoints = gameHandler.GetPlayerPunkte(i);
                }
                else if (gameHandler.GetPlayerPunkte(i) == winnerPoints)
                {
                    if (gameHandler.GetPlayerAnzahl() > i * 2 + 1)
                    {
                        returnString += " & " + gameHandler.GetPlayerName(i * 2) + " & " + gameHandler.GetPlayerName(i * 2 + 1);
                    }
                    else
                    {
                        returnString += " & " + gameHandler.GetPlayerName(i * 2);
                    }
                    isWinnerTxt = "ARE THE WINNERS";
                }
            }
        }
        host_winnerText.text = returnString;
        host_isWinnerText.text = isWinnerTxt;

        ShowWinnerRPC(returnString, isWinnerTxt);
    }

    [ClientRpc]
    void ShowWinnerRPC(string _winnerTxt, string _isWinnerTxt)
    {
        // The host already set its own texts in ShowWinner, so it skips the client panel.
        if (isServer)
            return;
        client_WinPanel.SetActive(true);
        client_winnerText.text = _winnerTxt;
        client_isWinnerText.text = _isWinnerTxt;
    }

    /// <summary>
    /// Marks the game as not started, tells every client to return to the lobby, then runs the
    /// connection cleanup.
    /// </summary>
    public void CloseBoard()
    {
        gameHandler.SetGameStarted(false);
        CloseBoardRPC();
        connectHandler.GameOverCleanUp();
    }

    [ClientRpc]
    void CloseBoardRPC()
    {
        gameHandler.SwitchLobbyPanel(true);
    }

    public void BackToBoardFromWin()
    {
        host_WinPanel.SetActive(false);
        endBoardPanel.SetActive(false);
        // Clients close their win panel; the host returns early since it closed its panels above.
        BackToBoardFromWinRPC();
    }

    [ClientRpc]
    void BackToBoardFromWinRPC()
    {
        if (isServer)
            return;
        client_WinPanel.SetActive(false);
    }

    /// <summary>
    /// Sets the another-board flag before the normal close path runs.
    /// </summary>
    public void AnotherBoard()
    {
        gameHandler.SetAnotherBoard();
        CloseBoard();
    }
}

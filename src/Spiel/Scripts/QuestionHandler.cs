/*
 * Runs a quiz question from the host's selection through distribution, buzzing, guessing and
 * scoring, with the server instance driving the host UI and clients mirroring it through Mirror
 * RPCs. OpenQuestionPanel loads the question and SetUpQuestion builds the host preview.
 * ShowQuestionPanel then sends the question to clients, either in one RPC or in 200000-byte chunks
 * acknowledged through SendNextCMD. Each client builds its own panel and reports through
 * SendReady, and after that the host's reveal, buzzer, timer and scoring buttons call [Server]
 * methods that fan out as ClientRpcs. The same private fields hold sender state on the server and
 * receiver state on clients, so isServer checks decide which side of each RPC body runs.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Handles all the questions for server and host
/// </summary>
public class QuestionHandler : NetworkBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later instances leave it unchanged.
    /// </summary>
    public static QuestionHandler Instance;

    [Header("Managers")]
    [SerializeField] private GameHandler gameHandler;
    [SerializeField] private PlayerHandler playerHandler;
    [SerializeField] private BoardHandler boardHandler;
    [SerializeField] private AudioHandler audioHandler;

    [Header("Both")]
    [Header("Prefabs")]
    [SerializeField] private GameObject lineupPrefab;
    [SerializeField] private GameObject markerPrefab;


    [Header("Host")]
    [Header("Groups")]
    [SerializeField] private GameObject allShowBtns;
    [SerializeField] private GameObject correctnessDeciderPanel;
    [Header("Question State Btns")]
    [SerializeField] private GameObject showQuestionBtn;
    [SerializeField] private GameObject endQuestionBtn;
    [SerializeField] private GameObject closeQuestionBtn;
    [Header("Show Btns")]
    [SerializeField] private GameObject showQuestionTextBtn;
    [SerializeField] private GameObject showAnswerTextBtn;
    [SerializeField] private GameObject showQuestionImageBtn;
    [SerializeField] private GameObject showAnswerImageBtn;
    [SerializeField] private GameObject hideImageBtn;
    [SerializeField] private GameObject showNextLineupBtn;
    [SerializeField] private GameObject showCoordsBtn;
    [Header("Audio Btns")]
    [SerializeField] private GameObject questionAudioBtn;
    [SerializeField] private GameObject answerAudioBtn;
    [SerializeField] private GameObject stopAudioBtn;
    [SerializeField] private TMP_InputField customQuestionAudioInput;
    [SerializeField] private TMP_InputField customAnswerAudioInput;

    [Header("Question State")]
    [SerializeField] private Image host_QuestionBackground;
    [SerializeField] private TMP_Text host_CategorieText;
    [SerializeField] private TMP_Text host_WertText;
    [SerializeField] private TMP_Text host_QuestionText;
    [SerializeField] private TMP_Text host_AnswerText;
    [SerializeField] private GameObject host_AnswerObj;
    [SerializeField] private RectTransform host_ImageContainer;
    [SerializeField] private RectTransform host_ImageBackground;
    [SerializeField] private RawImage host_Image;
    [SerializeField] private Transform host_LineupHolder;
    [SerializeField] private Transform host_MarkerHolder;
    [SerializeField] private GameObject host_Marker;
    [Header("Timer")]
    [SerializeField] private TMP_InputField customTimerInput;
    [SerializeField] private Slider host_TimerSlider;
    [SerializeField] private TMP_Text host_TimerText;


    [Header("Client")]
    [Header("Question State")]
    [SerializeField] private Image client_QuestionBackground;
    [SerializeField] private TMP_Text client_CategorieText;
    [SerializeField] private TMP_Text client_WertText;
    [SerializeField] private TMP_Text client_QuestionTxt;
    [SerializeField] private TMP_Text client_AnswerTxt;
    [SerializeField] private GameObject client_AnswerObj;
    [SerializeField] private RectTransform client_ImageContainer;
    [SerializeField] private RawImage client_Image;
    [SerializeField] private Transform client_LineupHolder;
    [SerializeField] private Transform client_MarkerHolder;
    [SerializeField] private GameObject client_Marker;

    [Header("Input")]
    [SerializeField] private Image buzzerImg;
    [SerializeField] private TMP_InputField guessInput;

    [Header("Timer")]
    [SerializeField] private Slider client_TimerSlider;
    [SerializeField] private TMP_Text client_TimerText;


    //internals
    private int curCol;
    private int curRow;
    private Question curQuestion;
    /// <summary>
    /// True on a client only between ShowQuestionPanelClient for a Map question and EndMapRPC;
    /// PressImage ignores clicks while it is false.
    /// </summary>
    private bool isMapQuestion;

    //internals Fixe DATA
    private List<TMP_Text> lineups;
    /// <summary>
    /// Index of the last revealed lineup entry; it starts at -1 so the first ShowNextLineUp reveals
    /// entry 0.
    /// </summary>
    private int curLineup;

    /// <summary>
    /// On the host, one marker per team or player for map answers; on a client, at most one marker
    /// for its own click.
    /// </summary>
    private List<GameObject> mapMarker;
    /// <summary>
    /// Last map click per index, in the host marker holder's local space, kept so
    /// RevealPlayerAnswer can send it later.
    /// </summary>
    private float[] coordsX;
    private float[] coordsY;

    private Texture2D questionTexture;
    private Texture2D answerTexture;

    private AudioClip questionAudio;
    private AudioClip answerAudio;

    /// <summary>
    /// Number of clients that have confirmed through SendReady; it resets to 0 when the count is
    /// reached.
    /// </summary>
    private int ready;
    /// <summary>
    /// Server-side flag for whether a buzz is accepted; it is cleared by the first buzz and by
    /// EndQuestion, and set again by Incorrect and KeinAbzug.
    /// </summary>
    private bool buzzerOffen;
    /// <summary>
    /// Per player id, whether that player may no longer buzz on the current question; it is sized
    /// to the player count in OpenQuestionPanel.
    /// </summary>
    private bool[] buzzerGesperrt;
    /// <summary>
    /// Player id (not team index) of the last accepted buzz, which Correct and Incorrect read.
    /// </summary>
    private int buzzered;

    private Coroutine curTimer;
    /// <summary>
    /// When true, a timer that runs out judges the pending buzz as incorrect or ends the question.
    /// </summary>
    private bool timerForce;

    //Data Handeling
    private int received;
    /// <summary>
    /// Media slot being transferred: 0 question image, 1 question audio, 2 answer image, 3 answer
    /// audio. The server and each client advance their own copy.
    /// </summary>
    private int curMedia;
    /// <summary>
    /// Server: set when the next SendNextCMD round must load the bytes of slot curMedia into
    /// curBytes.
    /// </summary>
    private bool newMedia;
    /// <summary>
    /// On the server, the bytes of the current slot still to send; on a client, the bytes received
    /// so far for that slot.
    /// </summary>
    private byte[] curBytes;
    /// <summary>
    /// Bytes sent so far and the total of all four media sizes; together they give the loading
    /// percentage.
    /// </summary>
    private long allReadyMedia;
    private long allMedia;

    #region Both

    private void Awake()
    {
        // Only the first instance claims the static reference; a second instance keeps running but
        // is not reachable through Instance.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Opens the Question Panel for the host
    /// </summary>
    /// <param name="collum">Categorie Index</param>
    /// <param name="row">Wert Index</param>
    public void OpenQuestionPanel(int collum, int row)
    {
        //show Obj
        allShowBtns.SetActive(false);
        endQuestionBtn.SetActive(false);
        correctnessDeciderPanel.SetActive(false);
        host_TimerSlider.gameObject.SetActive(false);
        closeQuestionBtn.SetActive(true);
        showQuestionBtn.SetActive(true);

        //save index
        curCol = collum;
        curRow = row;

        curLineup = -1;
        lineups = new List<TMP_Text>();
        // Destroy is deferred to the end of the frame, so childCount does not shrink during this
        // loop and every old lineup entry is removed.
        for (int i = 0; i < host_LineupHolder.childCount; i++)
        {
            Destroy(host_LineupHolder.GetChild(i).gameObject);
        }

        mapMarker = new List<GameObject>();
        for (int i = 0; i < host_MarkerHolder.childCount; i++)
        {
            Destroy(host_MarkerHolder.GetChild(i).gameObject);
        }


        buzzerOffen = true;
        // A fresh lock array means no player starts a new question locked out of the buzzer.
        buzzerGesperrt = new bool[gameHandler.GetPlayerAnzahl()];

        // The key combines column and row, so column 2, row 3 loads "Q-2-3".
        curQuestion = BoardSaver.LoadQuestion("Q-" + curCol + "-" + curRow);

        SetUpQuestion();
    }

    /// <summary>
    /// Sets up the data for a new question
    /// </summary>
    public void SetUpQuestion()
    {
        //set up player for question type
        playerHandler.ResetForNewQuestion(curQuestion.type);

        //basic settings
        if (curQuestion.gold)
        {
            host_QuestionBackground.color = gameHandler.GetBonusQuestionColor();
        }
        else
        {
            host_QuestionBackground.color = gameHandler.GetQuestionColor();
        }
        host_CategorieText.text = gameHandler.GetCategorieName(curCol);
        host_WertText.text = curQuestion.wert.ToString();

        // Question and answer text start red on the host; ShowQuestionTxt and ShowAnswerTxt turn
        // them black, so red marks text the players have not seen yet.
        if (string.IsNullOrEmpty(curQuestion.question))
        {
            host_QuestionText.gameObject.SetActive(false);
            showQuestionTextBtn.SetActive(false);
        }
        else
        {
            host_QuestionText.text = curQuestion.question;
            host_QuestionText.color = Color.red;
            host_QuestionText.gameObject.SetActive(true);
            showQuestionTextBtn.SetActive(true);
        }
        if (string.IsNullOrEmpty(curQuestion.answer))
        {
            host_AnswerObj.SetActive(false);
            showAnswerTextBtn.SetActive(false);
        }
        else
        {
            host_AnswerText.text = curQuestion.answer;
            host_AnswerText.color = Color.red;
            host_AnswerObj.SetActive(true);
            showAnswerTextBtn.SetActive(true);
        }

        hideImageBtn.SetActive(false);
        stopAudioBtn.SetActive(false);

        //images and audio
        if (curQuestion.mediaSize[0] > 0)
        {
            // The previous question's texture is destroyed before a new one is made. LoadImage
            // replaces the 1x1 placeholder's size with the decoded image's size.
            Destroy(questionTexture);
            questionTexture = new Texture2D(1, 1);
            questionTexture.LoadImage(curQuestion.image);
            // Called locally, not through an RPC, so only the host sees the question image now,
            // with its border; players see it after ShowQuestionImage.
            DisplayImage(questionTexture, true);
            showQuestionImageBtn.SetActive(true);
        }
        else
        {
            showQuestionImageBtn.SetActive(false);
            host_ImageContainer.gameObject.SetActive(false);
        }
        if (curQuestion.mediaSize[1] > 0)
        {
            questionAudioBtn.SetActive(true);
            questionAudio = WavUtility.ToAudioClip(curQuestion.audio, 0, "wav");
            stopAudioBtn.SetActive(true);
        }
        else
        {
            questionAudioBtn.SetActive(false);
        }
        if (curQuestion.mediaSize[2] > 0)
        {
            showAnswerImageBtn.SetActive(true);
            Destroy(answerTexture);
            answerTexture = new Texture2D(1, 1);
            answerTexture.LoadImage(curQuestion.answerImage);
        }
        else
        {
            showAnswerImageBtn.SetActive(false);
        }
        if (curQuestion.mediaSize[3] > 0)
        {
            answerAudioBtn.SetActive(true);
            answerAudio = WavUtility.ToAudioClip(curQuestion.answerAudio, 0, "wav");
            stopAudioBtn.SetActive(true);
        }
        else
        {
            answerAudioBtn.SetActive(false);
        }

        //question type specifig
        if (curQuestion.type == QuestionType.Lineup)
        {
            showNextLineupBtn.SetActive(true);
            host_LineupHolder.gameObject.SetActive(true);
            // Host lineup entries are all created at once in red; ShowNextLineUp turns them black
            // one by one as they are revealed.
            for (int i = 0; i < curQuestion.lineup.Length; i++)
            {
                TMP_Text temp = Instantiate(lineupPrefab, host_LineupHolder).GetComponent<TMP_Text>();
                temp.text = curQuestion.lineup[i];
                temp.color = Color.red;
                lineups.Add(temp);
            }
        }
        else
        {
            showNextLineupBtn.SetActive(false);
            host_LineupHolder.gameObject.SetActive(false);
        }

        if (curQuestion.type == QuestionType.Map)
        {
            showCoordsBtn.SetActive(true);
            // One marker and one coordinate pair per scoring item from playerHandler, colored by
            // team color i. All start at (0,0) until a click arrives.
            coordsX = new float[playerHandler.GetAnzahlItems()];
            coordsY = new float[playerHandler.GetAnzahlItems()];
            for (int i = 0; i < playerHandler.GetAnzahlItems(); i++)
            {
                GameObject temp = Instantiate(markerPrefab, host_MarkerHolder);
                temp.GetComponent<Image>().color = gameHandler.GetTeamColor(i);
                mapMarker.Add(temp);
                coordsX[i] = 0;
                coordsY[i] = 0;
            }
            host_Marker.SetActive(true);
            // Maps the stored answer pixel to the container's local space. This reads the
            // container rect after DisplayImage resized it. Example: coords[0]=400, texture width
            // 800, rect width 500, rect.x -250 gives 400*500/800-250 = 0, the center.
            float newX = (curQuestion.coords[0] * host_ImageContainer.rect.width / questionTexture.width) + host_ImageContainer.rect.x;
            float newY = (curQuestion.coords[1] * host_ImageContainer.rect.height / questionTexture.height) + host_ImageContainer.rect.y;
            host_Marker.transform.localPosition = new Vector3(newX, newY);
        }
        else
        {
            showCoordsBtn.SetActive(false);
            host_Marker.SetActive(false);
        }

        gameHandler.SwitchQuestionPanel(true);
    }

    /// <summary>
    /// Shows Question Panel to the player
    /// </summary>
    public void ShowQuestionPanel()
    {
        // Resets the ready count before any client can report. Shows loading screens until
        // AllPlayersLoaded clears them.
        showQuestionBtn.SetActive(false);
        ready = 0;
        gameHandler.LoadRpc(true);
        gameHandler.ShowLoading(true);

        if (CheckForLargeData())
        {
            // The chunked path sends a Question built from curQuestion in the start RPC. The four
            // media arrays then arrive slot by slot through SendNextCMD and SendNextRpc.
            Question _question = new Question(curQuestion);
            received = 0;
            newMedia = true;
            allReadyMedia = 0;
            StartSendQuestionRpc(curCol, curRow, _question);
        }
        else
        {
            SendQuestionWholeRPC(curCol, curRow, curQuestion);
        }
    }

    /// <summary>
    /// Checks for larger files
    /// </summary>
    /// <returns></returns>
    public bool CheckForLargeData()
    {
        // Sums all four media sizes into allMedia, which the chunk loop also uses as the
        // denominator of its percentage. Example: 150000 + 60000 = 210000 is above 200000, so the
        // chunked path is chosen.
        allMedia = 0;
        for (int i = 0; i < 4; i++)
        {
            allMedia += curQuestion.mediaSize[i];
        }
        return allMedia > 200000;
    }

    /// <summary>
    /// Sends to every client that they should expect a large chunk of data
    /// </summary>
    /// <param name="_col"></param>
    /// <param name="_row"></param>
    /// <param name="_question"></param>
    [ClientRpc]
    void StartSendQuestionRpc(int _col, int _row, Question _question)
    {
        //reset values 
        curMedia = 0;
        // On the host this RPC also runs, and since the fields are shared, the reset here also
        // clears the sender-side slot counter and buffer that SendNextCMD uses.
        curBytes = new byte[0];
        gameHandler.ShowLoadingBar(true);

        // The host stops after the reset. Clients store the question and send the first
        // acknowledgement, which makes the server send the first chunk.
        if (isServer)
        {
            return;
        }
        curRow = _row;
        curCol = _col;
        curQuestion = _question;
        SendNextCMD();
    }

    /// <summary>
    /// Sends an Answer Okay that he received the data
    /// </summary>
    [Command(requiresAuthority = false)]
    void SendNextCMD()
    {
        // A round advances only when acknowledgements reach the player count, so every client must
        // hold chunk n before chunk n+1 is sent.
        received++;
        if (received < gameHandler.GetPlayerAnzahl())
        {
            return;
        }

        received = 0;
        // curMedia passes 3 only after slot 3 has been sent in full, so all four slots are done.
        if (curMedia > 3)
        {
            SendOverRpc();
            return;
        }

        if (newMedia)
        {
            curBytes = new byte[0];
            // An absent slot leaves curBytes empty, so an empty chunk is sent and clients advance
            // past that slot with no data.
            if (curMedia == 0 && curQuestion.mediaSize[0] > 0)
            {
                curBytes = (byte[])curQuestion.image.Clone();
            }
            else if (curMedia == 1 && curQuestion.mediaSize[1] > 0)
            {
                curBytes = (byte[])curQuestion.audio.Clone();
            }
            else if (curMedia == 2 && curQuestion.mediaSize[2] > 0)
            {
                curBytes = (byte[])curQuestion.answerImage.Clone();
            }
            else if (curMedia == 3 && curQuestion.mediaSize[3] > 0)
            {
                curBytes = (byte[])curQuestion.answerAudio.Clone();
            }
            newMedia = false;
        }

        byte[] _byte = null;

        // A full 200000-byte chunk keeps the slot open. A shorter chunk, even an empty one, closes
        // it. Example: 450000 bytes go as 200000, 200000 and 50000; exactly 200000 bytes go as
        // 200000, then an empty chunk to close.
        if (curBytes.Length >= 200000)
        {
            _byte = curBytes.Take(200000).ToArray();
            curBytes = curBytes.Skip(200000).ToArray();
            allReadyMedia += 200000;
        }
        else
        {
            _byte = curBytes;
            curMedia++;
            newMedia = true;
            allReadyMedia += curBytes.Length;
        }

        // Percentage of all media sent so far; with allMedia 450000 and 200000 sent, this gives
        // 44.
        int _percent = (int)((float)allReadyMedia / allMedia * 100f);
        SendNextRpc(_byte, _percent);
    }

    /// <summary>
    /// Sends next Data Snippet
    /// </summary>
    /// <param name="_bytes"></param>
    [ClientRpc]
    void SendNextRpc(byte[] _bytes, int _percent)
    {
        gameHandler.SetLoadingBar(_percent);

        // The host only updates its loading bar. It keeps its own media and must not append to the
        // shared curBytes, which holds the data still to send.
        if (isServer)
        {
            return;
        }

        curBytes = curBytes.Concat(_bytes).ToArray();

        // Matches the server's rule: a chunk shorter than 200000 bytes is the end of the slot. The
        // buffer is stored into the field for the client's own curMedia, then cleared for the next
        // slot.
        if (_bytes.Length < 200000)
        {
            //last part of a media
            if (curMedia == 0)
            {
                curQuestion.image = (byte[])curBytes.Clone();
            }
            else if (curMedia == 1)
            {
                curQuestion.audio = (byte[])curBytes.Clone();
            }
            else if (curMedia == 2)
            {
                curQuestion.answerImage = (byte[])curBytes.Clone();
            }
            else if (curMedia == 3)
            {
                curQuestion.answerAudio = (byte[])curBytes.Clone();
            }
            curBytes = new byte[0];
            curMedia++;
        }

        // Acknowledges this chunk, adding to the server's count for the next round.
        SendNextCMD();
    }

    /// <summary>
    /// Sends notice that all data was sent
    /// </summary>
    [ClientRpc]
    void SendOverRpc()
    {
        // Runs on every client, host included. On the host, ShowQuestionPanelClient only updates
        // the board before it returns.
        gameHandler.ShowLoadingBar(false);
        ShowQuestionPanelClient();
    }

    /// <summary>
    /// Sends Who Question and Answer Data if the data is small enough for one transaction
    /// </summary>
    /// <param name="_col"></param>
    /// <param name="_row"></param>
    /// <param name="_question"></param>
    [ClientRpc]
    void SendQuestionWholeRPC(int _col, int _row, Question _question)
    {
        curRow = _row;
        curCol = _col;
        curQuestion = _question;
        ShowQuestionPanelClient();
    }

    /// <summary>
    /// Sets up the question on the client and shows it there
    /// </summary>
    void ShowQuestionPanelClient()
    {
        //update Host Board
        playerHandler.QuestionActive(curQuestion.type);
        boardHandler.QuestionOpened(curCol, curRow);

        //Dont Set up q2a client for host
        if (isServer)
        {
            return;
        }

        //set up player for question type
        playerHandler.ResetForNewQuestion(curQuestion.type);

        //basic settings
        client_QuestionTxt.gameObject.SetActive(false);
        client_Image.gameObject.SetActive(false);
        client_AnswerObj.SetActive(false);
        client_Marker.SetActive(false);
        if (curQuestion.gold)
        {
            client_QuestionBackground.color = gameHandler.GetBonusQuestionColor();
        }
        else
        {
            client_QuestionBackground.color = gameHandler.GetQuestionColor();
        }
        client_CategorieText.text = gameHandler.GetCategorieName(curCol);
        client_WertText.text = curQuestion.wert.ToString();

        lineups = new List<TMP_Text>();
        for (int i = 0; i < client_LineupHolder.childCount; i++)
        {
            Destroy(client_LineupHolder.GetChild(i).gameObject);
        }

        mapMarker = new List<GameObject>();
        for (int i = 0; i < client_MarkerHolder.childCount; i++)
        {
            Destroy(client_MarkerHolder.GetChild(i).gameObject);
        }

        buzzerImg.gameObject.SetActive(false);
        guessInput.gameObject.SetActive(false);
        isMapQuestion = false;
        // The input matches the question type: Guess shows the text field, Map enables image
        // clicks through isMapQuestion, and every other type shows the buzzer.
        if (curQuestion.type == QuestionType.Guess)
        {
            guessInput.gameObject.SetActive(true);
            guessInput.text = "";
        }
        else if (curQuestion.type == QuestionType.Map)
        {
            isMapQuestion = true;
        }
        else
        {
            buzzerImg.gameObject.SetActive(true);
            buzzerImg.color = gameHandler.GetBuzzerReadyColor();
        }

        //images and audio
        if (curQuestion.mediaSize[0] > 0)
        {
            Destroy(questionTexture);
            questionTexture = new Texture2D(1, 1);
            questionTexture.LoadImage(curQuestion.image);
        }
        if (curQuestion.mediaSize[1] > 0)
        {
            questionAudio = WavUtility.ToAudioClip(curQuestion.audio, 0, "wav");
        }
        if (curQuestion.mediaSize[2] > 0)
        {
            Destroy(answerTexture);
            answerTexture = new Texture2D(1, 1);
            answerTexture.LoadImage(curQuestion.answerImage);
        }
        if (curQuestion.mediaSize[3] > 0)
        {
            answerAudio = WavUtility.ToAudioClip(curQuestion.answerAudio, 0, "wav");
        }

        //Question Type specific
        client_LineupHolder.gameObject.SetActive(curQuestion.type == QuestionType.Lineup);

        //Set Active
        gameHandler.SwitchQuestionPanel(true);

        //Send Ready
        SendReady();
    }

    /// <summary>
    /// Counts the players that have loaded the question
    /// </summary>
    [Command(requiresAuthority = false)]
    void SendReady()
    {
        ready++;
        // When the count reaches the player count, it resets and the host's question controls are
        // unlocked.
        if (ready >= gameHandler.GetPlayerAnzahl())
        {
            ready = 0;
            AllPlayersLoaded();
        }
    }

    /// <summary>
    /// Gets called when all players have loaded the question
    /// </summary>
    void AllPlayersLoaded()
    {
        //show Obj
        allShowBtns.SetActive(true);
        host_TimerSlider.gameObject.SetActive(false);
        endQuestionBtn.SetActive(true);
        closeQuestionBtn.SetActive(false);
        gameHandler.LoadRpc(false);
        gameHandler.ShowLoading(false);
    }

    /// <summary>
    /// Called By Host to stop Question and stop being able to buzz
    /// will trigger events
    /// </summary>
    public void EndQuestion()
    {
        // Closing the buzzer first makes later BuzzerCMD calls return. Guess and Map questions
        // also get their type-specific end RPCs before the common EndQuestionRPC.
        buzzerOffen = false;
        if (curQuestion.type == QuestionType.Guess)
        {
            EndSchaetzRPC();
        }
        else if (curQuestion.type == QuestionType.Map)
        {
            EndMapRPC();
        }
        endQuestionBtn.SetActive(false);
        closeQuestionBtn.SetActive(true);
        EndQuestionRPC();
    }

    /// <summary>
    /// Forces the player to stop entering the guess if he hasnt already done so
    /// </summary>
    [ClientRpc]
    void EndSchaetzRPC()
    {
        if (isServer)
        {
            return;
        }
        // Each player client submits its final text through playerHandler when guessing ends.
        playerHandler.SetSchaetzAntwort(gameHandler.GetMyId(), guessInput.text);
        guessInput.gameObject.SetActive(false);
    }

    /// <summary>
    /// Forces the player to stop selecting the place for the answer
    /// </summary>
    [ClientRpc]
    void EndMapRPC()
    {
        if (isServer)
        {
            return;
        }
        // Later clicks on the image are ignored, but the marker already placed stays.
        isMapQuestion = false;
    }

    /// <summary>
    /// Ends the question phase
    /// </summary>
    [ClientRpc]
    void EndQuestionRPC()
    {
        boardHandler.QuestionAnswered(curCol, curRow);

        // Map questions never activate a buzzer, so there is none to deactivate.
        if (curQuestion.type != QuestionType.Map)
        {
            playerHandler.DeactivateBuzzer();
        }

        if (isServer)
        {
            return;
        }
        buzzerImg.color = gameHandler.GetBuzzerDeactiveColor();
    }

    /// <summary>
    /// Called when the host closes the answer
    /// </summary>
    public void CloseQuestion()
    {
        CloseQuestionRPC();
    }

    /// <summary>
    /// Closes the Question
    /// </summary>
    [ClientRpc]
    void CloseQuestionRPC()
    {
        audioHandler.Stop();
        // Stops any running timer coroutine before the panel closes, so TimerOver cannot fire for
        // a closed question.
        StopAllCoroutines();
        if (isServer)
        {
            host_TimerSlider.gameObject.SetActive(false);
        }
        else
        {
            client_TimerSlider.gameObject.SetActive(false);
        }
        playerHandler.DeactivateBuzzer();
        boardHandler.QuestionClosed(curCol, curRow);
        gameHandler.SwitchQuestionPanel(false);
    }
    #endregion

    #region Standard


    /// <summary>
    /// Starts Buzzer to first buzz in that person in
    /// </summary>
    [Client]
    public void Buzzer()
    {
        BuzzerCMD(gameHandler.GetMyId());
    }

    /// <summary>
    /// Sends notice to server that a client has buzzed in
    /// </summary>
    /// <param name="_playerID"></param>
    [Command(requiresAuthority = false)]
    void BuzzerCMD(int _playerID)
    {
        // Only the first buzz that arrives while the buzzer is open and the player is not locked
        // is accepted. Setting buzzerOffen to false right away rejects any later buzz.
        if (!buzzerOffen || buzzerGesperrt[_playerID])
        {
            return;
        }
        buzzerOffen = false;

        BuzzerRPC(_playerID);

        // A buzz hides any image shown to players and shows the host the correct and incorrect
        // buttons for this player.
        HideImage();

        buzzered = _playerID;
        correctnessDeciderPanel.SetActive(true);
    }

    /// <summary>
    /// Shows everyone who buzzed in
    /// </summary>
    /// <param name="_playerID"></param>
    [ClientRpc]
    void BuzzerRPC(int _playerID)
    {
        audioHandler.PlayBuzzerSound();

        audioHandler.Stop();
        // Stops a running timer on every machine so it cannot run out while the buzz is being
        // judged.
        if (curTimer != null)
        {
            StopCoroutine(curTimer);
        }

        playerHandler.PlayerBuzzered(_playerID);

        if (isServer)
        {
            return;
        }
        // The player who buzzed sees the pressed color; everyone else sees the buzzer as inactive.
        buzzerImg.color = _playerID == gameHandler.GetMyId() ? gameHandler.GetBuzzerPressedColor() : gameHandler.GetBuzzerDeactiveColor();
    }

    /// <summary>
    /// Blocks or unblocks a certain player from buzzing in
    /// </summary>
    /// <param name="_playerID"></param>
    [Server]
    public void LockBuzzer(int _playerID)
    {
        // Guess and Map questions have no buzzer to lock. An id outside the lock array is ignored.
        if (curQuestion.type == QuestionType.Guess || curQuestion.type == QuestionType.Map)
        {
            return;
        }

        if (buzzerGesperrt.Length <= _playerID)
        {
            return;
        }

        // Each call toggles the lock, so pressing twice for the same player unlocks them again.
        buzzerGesperrt[_playerID] = !buzzerGesperrt[_playerID];

        LockBuzzerRPC(_playerID, buzzerGesperrt[_playerID], buzzerOffen);
    }

    /// <summary>
    /// locks buzzer and shows it to everyone
    /// </summary>
    /// <param name="_playerID"></param>
    /// <param name="_locked"></param>
    [ClientRpc]
    void LockBuzzerRPC(int _playerID, bool _locked, bool _buzzerFrei)
    {
        // A player shows as locked if they are locked or if the buzzer is closed. Only that
        // player's own client recolors its buzzer.
        playerHandler.LockPlayerBuzzer(_playerID, !_buzzerFrei || _locked);

        if (gameHandler.GetMyId() != _playerID || isServer)
        {
            return;
        }

        buzzerImg.color = _buzzerFrei && !_locked ? gameHandler.GetBuzzerReadyColor() : gameHandler.GetBuzzerDeactiveColor();
    }




    /// <summary>
    /// Changes Input so that the changed text gets send
    /// </summary>
    [Client]
    public void ChangeTextFieldInput()
    {
        // A field locked by a teammate's selection does not send its text.
        if (!guessInput.interactable)
        {
            return;
        }
        ChangeTextFieldInputCMD(gameHandler.GetMyId(), guessInput.text);
    }

    /// <summary>
    /// Gets changed inputfield from client and synchronizes it 
    /// </summary>
    /// <param name="_playerID"></param>
    /// <param name="_input"></param>
    [Command(requiresAuthority = false)]
    void ChangeTextFieldInputCMD(int _playerID, string _input)
    {
        //set server side value
        playerHandler.SetSchaetzAntwort(_playerID, _input);

        //Sync the team partner's input
        if (gameHandler.IsTeamMode())
        {
            // Maps a player id to its team partner: even ids add 1 and odd ids subtract 1, so 4
            // goes to 5 and 5 goes to 4.
            ChangeTextFieldInputRPC(_playerID - (_playerID % 2 * 2 - 1), _input);
        }
    }

    /// <summary>
    /// Changes the Players Input to show that the other player dont have to write it
    /// </summary>
    /// <param name="_playerId"></param>
    /// <param name="_input"></param>
    [ClientRpc]
    void ChangeTextFieldInputRPC(int _playerId, string _input)
    {
        if (isServer || gameHandler.GetMyId() != _playerId)
        {
            return;
        }
        guessInput.text = _input;
    }

    /// <summary>
    /// Locks Input so that the another player is the only one who can write in the answer
    /// </summary>
    /// <param name="_select"></param>
    public void SelectInput(bool _select)
    {
        if (!gameHandler.IsTeamMode())
        {
            return;
        }
        LockGuessCmd(gameHandler.GetMyId(), _select);
    }

    /// <summary>
    /// Sends notice that another player can select and write answer if Select is false
    /// </summary>
    /// <param name="_playerId"></param>
    /// <param name="_lock"></param>
    [Command(requiresAuthority = false)]
    void LockGuessCmd(int _playerId, bool _lock)
    {
        // Uses the same partner mapping, so selecting one's own field locks the partner's field,
        // and deselecting unlocks it.
        LockGuessRpc(_playerId - (_playerId % 2 * 2 - 1), _lock);
    }

    /// <summary>
    /// Shows that the input is locked / not locked
    /// </summary>
    /// <param name="_playerId"></param>
    /// <param name="_select"></param>
    [ClientRpc]
    void LockGuessRpc(int _playerId, bool _select)
    {
        if (gameHandler.GetMyId() != _playerId)
        {
            return;
        }

        // The field stays editable only while the partner is not selecting theirs.
        guessInput.interactable = !_select;
    }



    /// <summary>
    /// Gets run when the player clicks on the image if it is a map question
    /// get the coords and sends it to the server
    /// </summary>
    public void PressImage()
    {
        if (!isMapQuestion)
        {
            return;
        }

        // Converts the mouse position to local coordinates in the client image's rect, using a
        // null camera. The point is sent to the server and the local marker moves at once.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(client_Image.rectTransform, Mouse.current.position.ReadValue(), null, out Vector2 coords);
        PressedImageCMD(gameHandler.GetMyId(), coords.x, coords.y);
        SetMarkerClient(coords.x, coords.y);
    }

    /// <summary>
    /// Saves the placed marker and calculates its distance to the answer
    /// </summary>
    /// <param name="_playerIndex"></param>
    /// <param name="_x"></param>
    /// <param name="_y"></param>
    [Command(requiresAuthority = false)]
    void PressedImageCMD(int _playerIndex, float _x, float _y)
    {
        if (gameHandler.IsTeamMode()) // use the team index
        {
            // In team mode both partners write to one team slot, so ids 2 and 3 both use index 1.
            _playerIndex /= 2;
        }

        mapMarker[_playerIndex].transform.localPosition = new Vector3(_x, _y);

        coordsX[_playerIndex] = _x;
        coordsY[_playerIndex] = _y;

        // Reverses the mapping in SetUpQuestion from local space to texture pixels. Example: x=0,
        // rect.x -250, width 500, texture 800 gives 250*800/500 = 400. The stored answer is the
        // pixel distance to the answer coordinates, as a string.
        int _plotX = (int)((_x - host_ImageContainer.rect.x) * questionTexture.width / host_ImageContainer.rect.width);
        int _plotY = (int)((_y - host_ImageContainer.rect.y) * questionTexture.height / host_ImageContainer.rect.height);
        // In team mode the distance is stored under the team's first player id (team index times
        // 2).
        playerHandler.SetSchaetzAntwort(_playerIndex * (gameHandler.IsTeamMode() ? 2 : 1), "" + Mathf.Sqrt(Mathf.Pow(_plotX - curQuestion.coords[0], 2) + Mathf.Pow(_plotY - curQuestion.coords[1], 2)));

        if (gameHandler.IsTeamMode())// set team for other player
        {
            PressedImageRPC(_playerIndex, _x, _y);
        }
    }

    /// <summary>
    /// Shows the placement of the partner player to the team
    /// </summary>
    /// <param name="_playerIndex"></param>
    /// <param name="_x"></param>
    /// <param name="_y"></param>
    [ClientRpc]
    void PressedImageRPC(int _playerIndex, float _x, float _y)
    {
        // Both partners of the team receive the marker; for the clicking player it is placed a
        // second time at the same spot.
        if (gameHandler.GetMyId() / 2 != _playerIndex) // dont continue if not in correct player
        {
            return;
        }

        SetMarkerClient(_x, _y);
    }

    /// <summary>
    /// Client Only: creates marker and places it at the coordinates
    /// </summary>
    /// <param name="_x"></param>
    /// <param name="_y"></param>
    [Client]
    void SetMarkerClient(float _x, float _y)
    {
        // Each client keeps one marker, created on the first click and moved on later ones, in its
        // own team's color.
        if (mapMarker.Count > 0)
        {
            mapMarker[0].transform.localPosition = new Vector3(_x, _y);
            return;
        }

        GameObject marker = Instantiate(markerPrefab, client_MarkerHolder);
        marker.transform.localPosition = new Vector3(_x, _y);
        marker.GetComponent<Image>().color = gameHandler.GetTeamColor(gameHandler.GetMyId() / (gameHandler.IsTeamMode() ? 2 : 1));
        mapMarker.Add(marker);
    }

    /// <summary>
    /// Reveals the question text: the host copy turns from red to black, and player clients show
    /// it.
    /// </summary>
    [Server]
    public void ShowQuestionTxt()
    {
        showQuestionTextBtn.SetActive(false);
        host_QuestionText.color = Color.black;
        ShowQuestionTxtRPC();
    }

    [ClientRpc]
    void ShowQuestionTxtRPC()
    {
        if (isServer)
        {
            return;
        }
        client_QuestionTxt.gameObject.SetActive(true);
        client_QuestionTxt.text = curQuestion.question;
    }

    /// <summary>
    /// Reveals the answer text the same way as the question text. Correct also calls it.
    /// </summary>
    [Server]
    public void ShowAnswerTxt()
    {
        showAnswerTextBtn.SetActive(false);
        host_AnswerText.color = Color.black;
        ShowAnswerTxtRPC();
    }

    [ClientRpc]
    void ShowAnswerTxtRPC()
    {
        if (isServer)
        {
            return;
        }
        client_AnswerObj.SetActive(true);
        client_AnswerTxt.text = curQuestion.answer;
    }

    /// <summary>
    /// Advances one lineup entry and hides the button at the last one. With three entries the
    /// indices go 0, 1, 2, and the button disappears when 2 is shown.
    /// </summary>
    [Server]
    public void ShowNextLineUp()
    {
        curLineup++;
        if (curLineup == curQuestion.lineup.Length - 1)
        {
            showNextLineupBtn.SetActive(false);
        }
        lineups[curLineup].color = Color.black;

        ShowNextLineUpRPC(curLineup);
    }

    /// <summary>
    /// Clients add a new text per reveal, so their list grows in reveal order; the host recolors
    /// its existing entry instead.
    /// </summary>
    [ClientRpc]
    void ShowNextLineUpRPC(int _currLineup)
    {
        GameObject newLineUp = Instantiate(lineupPrefab, client_LineupHolder);
        newLineUp.GetComponent<TMP_Text>().text = curQuestion.lineup[_currLineup];
    }

    /// <summary>
    /// Showing one image offers the other one if it exists, so the host can switch between question
    /// and answer image.
    /// </summary>
    [Server]
    public void ShowQuestionImage()
    {
        hideImageBtn.SetActive(true);
		showQuestionImageBtn.SetActive(false);
		showAnswerImageBtn.SetActive(curQuestion.mediaSize[2] > 0);
        ShowQuestionImageRPC();
    }

    [ClientRpc]
    void ShowQuestionImageRPC()
    {
        DisplayImage(questionTexture);
    }

    [Server]
    public void ShowAnswerImage()
    {
        hideImageBtn.SetActive(true);
        showAnswerImageBtn.SetActive(false);
        showQuestionImageBtn.SetActive(curQuestion.mediaSize[0] > 0);
        ShowAnswerImageRPC();
    }

    [ClientRpc]
    void ShowAnswerImageRPC()
    {
        DisplayImage(answerTexture);
    }

    /// <summary>
    /// Fits the image to a 1000-unit width unless that makes it taller than 250, in which case the
    /// height is fixed at 500. Example: 2000x400 becomes 1000x200; 800x600 becomes about 667x500.
    /// </summary>
    void DisplayImage(Texture2D _texture, bool _showBorder = false)
    {
        float _factor = 1000f / _texture.width;
        bool _heightFactor = _texture.height * _factor <= 250;

        float _width = _heightFactor ? 1000 : _texture.width * (500f / _texture.height);
        float _height = _heightFactor ? _texture.height * _factor : 500;

        RectTransform _container = isServer ? host_ImageContainer : client_ImageContainer;
        RawImage _rawImage = isServer ? host_Image : client_Image;

        _container.sizeDelta = new Vector2(_width, _height);
        _container.gameObject.SetActive(true);
        _rawImage.gameObject.SetActive(true);
        _rawImage.texture = _texture;

        // Only the host has a background frame, 10 units larger on each side; it is visible only
        // when _showBorder is true.
        if (isServer)
        {
            host_ImageBackground.sizeDelta = new Vector2(_width + 20, _height + 20);
            host_ImageBackground.gameObject.SetActive(_showBorder);
        }
    }

    /// <summary>
    /// Hides the image from players only. The host keeps its copy visible and gets a frame sized by
    /// the same rule as DisplayImage plus 20, and both image buttons are offered again where the
    /// media exists.
    /// </summary>
    public void HideImage()
    {
        HideImageRpc();

        hideImageBtn.SetActive(false);
        showQuestionImageBtn.SetActive(curQuestion.mediaSize[0] > 0);
        showAnswerImageBtn.SetActive(curQuestion.mediaSize[2] > 0);

        Texture _texture = host_Image.texture;
        // No texture has been shown yet, so there is nothing to frame.
        if (_texture == null)
        {
            return;
        }
        float _factor = 1000f / _texture.width;
        bool _heightFactor = _texture.height * _factor <= 250;

        float _width = _heightFactor ? 1000 + 20 : _texture.width * (500f / _texture.height) + 20;
        float _height = _heightFactor ? _texture.height * _factor + 20 : 500 + 20;

        host_ImageBackground.sizeDelta = new Vector2(_width, _height);
        host_ImageBackground.gameObject.SetActive(true);
    }

    [ClientRpc]
    void HideImageRpc()
    {
        if (isServer)
        {
            return;
        }
        client_Image.gameObject.SetActive(false);
    }

    /// <summary>
    /// plays loaded Sound if enough time is left
    /// </summary>
    /// <param name="_length"></param>
    [Server]
    public void PlayQuestionSound(float _length)
    {
        // A length of -1 means the length is read from the custom input. A comma is accepted as
        // the decimal separator, so "2,5" is parsed as 2.5. Unparseable text plays nothing.
        if (_length == -1 && !float.TryParse(customQuestionAudioInput.text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out _length))
        {
            return;
        }

        PlayQuestionSoundRPC(_length);
    }

    [ClientRpc]
    void PlayQuestionSoundRPC(float _length)
    {
        audioHandler.PlayMedia(questionAudio, _length);
    }

    /// <summary>
    /// plays loaded Sound if enough time is left
    /// </summary>
    /// <param name="_length"></param>
    [Server]
    public void PlayAnswerSound(float _length)
    {
        // Same -1 rule for the answer audio, read from its own custom input.
        if (_length == -1 && !float.TryParse(customAnswerAudioInput.text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out _length))
        {
            return;
        }

        PlayAnswerSoundRPC(_length);
    }

    [ClientRpc]
    void PlayAnswerSoundRPC(float _length)
    {
        audioHandler.PlayMedia(answerAudio, _length);
    }

    /// <summary>
    /// Shows the answer of a player
    /// </summary>
    /// <param name="_teamId"></param>
    public void RevealPlayerAnswer(int _teamId)
    {
        // Guess questions reveal the stored text. Other types send the coordinates recorded for
        // this index, with an empty text.
        if (curQuestion.type == QuestionType.Guess)
        {
            RevealPlayerAnswerRPC(_teamId, playerHandler.GetSchaetzAntwort(_teamId), 0, 0);
        }
        else
        {
            RevealPlayerAnswerRPC(_teamId, "", coordsX[_teamId], coordsY[_teamId]);
        }
    }

    /// <summary>
    /// Shows their guesses and eventually marks where they guessed
    /// </summary>
    /// <param name="_teamId"></param>
    /// <param name="_antwort"></param>
    /// <param name="_x"></param>
    /// <param name="_y"></param>
    [ClientRpc]
    void RevealPlayerAnswerRPC(int _teamId, string _antwort, float _x, float _y)
    {
        if (isServer)
        {
            return;
        }

        // In team mode the text is stored under the team's first player id; on the map path a new
        // marker is added each time, in the team's color.
        if (curQuestion.type == QuestionType.Guess)
        {
            playerHandler.SetSchaetzAntwort(_teamId * (gameHandler.IsTeamMode() ? 2 : 1), _antwort);
        }
        else
        {
            GameObject marker = Instantiate(markerPrefab, client_MarkerHolder);
            marker.transform.localPosition = new Vector3(_x, _y);
            marker.GetComponent<Image>().color = gameHandler.GetTeamColor(_teamId);
        }
    }

    /// <summary>
    /// Shows the correct answer on the map
    /// </summary>
    [Server]
    public void ShowAnswerMarker()
    {
        showCoordsBtn.SetActive(false);
        ShowAnswerMarkerRPC();
    }

    /// <summary>
    /// Shows the user the correct answer on the map
    /// </summary>
    [ClientRpc]
    void ShowAnswerMarkerRPC()
    {
        // Uses the same pixel-to-local mapping as the host marker, but with the client image's
        // rect.
        if (isServer)
        {
            return;
        }
        client_Marker.SetActive(true);

        float newX = (curQuestion.coords[0] * client_Image.rectTransform.rect.width / questionTexture.width) + client_Image.rectTransform.rect.x;
        float newY = (curQuestion.coords[1] * client_Image.rectTransform.rect.height / questionTexture.height) + client_Image.rectTransform.rect.y;
        client_Marker.transform.localPosition = new Vector3(newX, newY);
    }

    /// <summary>
    /// Gives player points when he gets it correct
    /// </summary>
    /// <param name="_teamId"></param>
    [Server]
    public void GivePoints(int _teamId)
    {
        // The award is the question value times the board multiplier, truncated: 300 with 1.5
        // gives 450. AddPlayerPunkte returns the new total, which is broadcast with a positive
        // sign.
        int _punkte = gameHandler.AddPlayerPunkte(_teamId, (int)(curQuestion.wert * boardHandler.GetMultiplier()));
        gameHandler.PunkteChangedRPC(_teamId, _punkte, 1);
    }

    /// <summary>
    /// get Called when Team was correct with their answer
    /// </summary>
    public void Correct()
    {
        correctnessDeciderPanel.SetActive(false);
        // buzzered is a player id, so in team mode it is halved to the team index that scores.
        GivePoints(buzzered / (gameHandler.IsTeamMode() ? 2 : 1));
        ShowAnswerTxt();
        CorrectRPC();
    }

    [ClientRpc]
    void CorrectRPC()
    {
        playerHandler.DeactivateBuzzer();

        if (isServer)
        {
            return;
        }

        buzzerImg.color = gameHandler.GetBuzzerDeactiveColor();
    }




    /// <summary>
    /// Get called when Team is Wrong and cant buzz in again
    /// </summary>
    public void Incorrect()
    {
        correctnessDeciderPanel.SetActive(false);
        // Locks the player who buzzed (by player id, not team) for the rest of this question.
        buzzerGesperrt[buzzered] = true;

        int _playerId = buzzered / (gameHandler.IsTeamMode() ? 2 : 1);
        // Penalty is value times penalty multiplier times board multiplier, truncated: 200 with
        // 0.5 and 2 gives 200, which is subtracted.
        int _abzug = (int)(curQuestion.wert * boardHandler.GetStrafeMultiplier() * boardHandler.GetMultiplier());
        int _punkte = gameHandler.AddPlayerPunkte(_playerId, -_abzug);

        gameHandler.PunkteChangedRPC(_playerId, _punkte, -1);

        // Reopens the buzzer for everyone else and sends the whole lock array so every client
        // redraws every player's lock state.
        buzzerOffen = true;
        IncorrectRPC(buzzerGesperrt);
    }

    [ClientRpc]
    void IncorrectRPC(bool[] _buzzerGesperrt)
    {
        // Loops over the player count, so the array sent must have at least that many entries.
        for (int i = 0; i < gameHandler.GetPlayerAnzahl(); i++)
        {
            playerHandler.LockPlayerBuzzer(i, _buzzerGesperrt[i]);
        }

        if (isServer)
        {
            return;
        }

        if (_buzzerGesperrt[gameHandler.GetMyId()])
        {
            buzzerImg.color = gameHandler.GetBuzzerDeactiveColor();
        }
        else
        {
            buzzerImg.color = gameHandler.GetBuzzerReadyColor();
        }
    }

    /// <summary>
    /// Reopens the buzzer without a point deduction
    /// </summary>
    public void KeinAbzug()
    {
        // The buzzing player is neither penalized nor locked, so they may buzz again.
        correctnessDeciderPanel.SetActive(false);
        buzzerOffen = true;
        IncorrectRPC(buzzerGesperrt);
    }

    /// <summary>
    /// Starts the timer with one use timer
    /// </summary>
    /// <param name="_time"></param>
    [Server]
    public void StartTimer(float _time)
    {
        // A negative time means the duration is read from the custom input, with a comma accepted
        // as the decimal separator; unparseable text starts no timer.
        if (_time < 0 && !float.TryParse(customTimerInput.text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out _time))
        {
            return;
        }
        StartTimerRPC(_time);
    }

    [ClientRpc]
    void StartTimerRPC(float _time)
    {
        // A new timer replaces any running one instead of running beside it.
        if (curTimer != null)
        {
            StopCoroutine(curTimer);
        }
        curTimer = StartCoroutine(Timer(_time));
    }

    /// <summary>
    /// Counts the time down and shows it on the slider
    /// </summary>
    /// <param name="_time"></param>
    /// <returns></returns>
    IEnumerator Timer(float _time)
    {
        // The host counts down on its own slider and each client on theirs. The text shows whole
        // seconds rounded up, so 2.3 remaining shows 3.
        Slider _timerSlider = isServer ? host_TimerSlider : client_TimerSlider;
        TMP_Text _timerText = isServer ? host_TimerText : client_TimerText;
        _timerSlider.gameObject.SetActive(true);
        _timerSlider.maxValue = _time;

        while (_time > 0)
        {
            _timerSlider.value = _time;
            _timerText.text = Mathf.Ceil(_time).ToString();
            // Counts down one physics step at a time, subtracting fixedDeltaTime after each one.
            yield return new WaitForFixedUpdate();
            _time -= Time.fixedDeltaTime;
        }

        _timerSlider.gameObject.SetActive(false);

        // Only a timer that runs out reaches this line; one stopped through StopCoroutine does
        // not, so TimerOver runs on the server only when time really expires.
        if (isServer)
        {
            TimerOver();
        }
    }

    /// <summary>
    /// if option timer force
    /// Judges Guess if not yet judged
    /// ends Question
    /// </summary>
    [Server]
    void TimerOver()
    {
        if (!timerForce)
        {
            return;
        }

        // If a buzz is waiting for judgment, running out counts as incorrect; otherwise the whole
        // question ends.
        if (correctnessDeciderPanel.activeSelf)
        {
            Incorrect();
        }
        else
        {
            EndQuestion();
        }
    }

    [Server]
    public void StopTimer()
    {
        StopTimerRpc();
    }

    [ClientRpc]
    void StopTimerRpc()
    {
        // Without a started timer there is nothing to stop and the slider is left as it is.
        if (curTimer == null)
        {
            return;
        }
        StopCoroutine(curTimer);

        if (isServer)
        {
            host_TimerSlider.gameObject.SetActive(false);
        }
        else
        {
            client_TimerSlider.gameObject.SetActive(false);
        }
    }

    [Server]
    public void ForceTimerToggle(bool _on)
    {
        // Read only by TimerOver when a timer runs out.
        timerForce = _on;
    }
    #endregion
}

/*
 * Backs the board editor: BoardClick loads a board and lists its duels from the Duels folder,
 * QuestionClick opens one question's lineup, and OpenDuel opens one duel's question and answers.
 * Lineup rows and duel answers are edited in UI items and moved in two steps: a Switch method
 * marks one row and shows insert buttons on the others, then an Einfuegen method moves that row's
 * text to the clicked place. Only Save writes the lineup and the open duel through BoardSaver,
 * while AddDuel and DeleteDuel write duel files at once.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

/// <summary>
/// Manager der Create Scene (Board Editor): Lineups der Fragen und die Duelle eines Boards bearbeiten
/// </summary>
public class CreateScript : MonoBehaviour, IManager
{
    /// <summary>
    /// Set by the first Awake only; a later instance leaves it pointing at the first.
    /// </summary>
    public static CreateScript Instance;

    [SerializeField] private GameObject settingsScreen;

    [Header("LineUp")]
    [SerializeField] private GameObject lineUpPrefab;
    [SerializeField] private Transform lineUpHolder;

    [Header("Duel")]
    [SerializeField] private GameObject duelPrefab;
    [SerializeField] private Transform duelHolder;
    [SerializeField] private GameObject duelAntwortPrefab;
    [SerializeField] private Transform duelAntwortHolder;
    [SerializeField] private TMP_InputField duelQuestionInput;

    private BoardData curBoard;
    /// <summary>
    /// curQuestion and curDuel are null when nothing is open, and Save then skips them.
    /// </summary>
    private Question curQuestion;
    private Duel curDuel;

    /// <summary>
    /// Each item's stored index equals its list position; deletes renumber the rest to keep this
    /// true.
    /// </summary>
    private List<LineUpItemScript> lineUps = new List<LineUpItemScript>();
    private List<DuelItemScript> duels = new List<DuelItemScript>();
    private List<DuelAntwortItemScript> duelAntworten = new List<DuelAntwortItemScript>();
    /// <summary>
    /// These are -1 when no row is picked. The Einfuegen methods index with them, so a Switch call
    /// must come first or the list indexer throws.
    /// </summary>
    private int switchLineUp = -1;
    private int switchAntwort = -1;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    #region IManager
    public void BoardClick(string name)
    {
        curBoard = BoardSaver.LoadBoard(Application.persistentDataPath + "/Boards/" + name);

        //die offene Frage und das offene Duell gehören zum alten Board
        curQuestion = null;
        curDuel = null;
        duelQuestionInput.text = "";
        for (int i = 0; i < lineUps.Count; i++)
        {
            Destroy(lineUps[i].gameObject);
        }
        lineUps = new List<LineUpItemScript>();
        switchLineUp = -1;
        for (int i = 0; i < duelAntworten.Count; i++)
        {
            Destroy(duelAntworten[i].gameObject);
        }
        duelAntworten = new List<DuelAntwortItemScript>();
        switchAntwort = -1;

        for (int i = 0; i < duels.Count; i++)
        {
            Destroy(duels[i].gameObject);
        }
        duels = new List<DuelItemScript>();

        // Makes one duel item per file in the board's Duels folder, loading them by index 0 to
        // n-1, so the files must be numbered without gaps, which DeleteDuel keeps. A missing
        // folder makes GetFiles throw.
        string[] duelPaths = Directory.GetFiles(Application.persistentDataPath + "/Boards/" + name + "/Duels");
        for (int i = 0; i < duelPaths.Length; i++)
        {
            AddDuelItem(BoardSaver.LoadDuelFromIndex(i));
        }
    }

    public void QuestionClick(int collum, int row)
    {
        // Looked up by the name Q-<collum>-<row>, e.g. Q-2-3. On null a new question is made with
        // that position, a four-int mediaSize and no lineup, and only Save writes it.
        curQuestion = BoardSaver.LoadQuestion("Q-" + collum + "-" + row);
        if (curQuestion == null)
        {
            curQuestion = new Question();
            curQuestion.categorie = collum;
            curQuestion.index = row;
            curQuestion.mediaSize = new int[4];
        }

        for (int i = 0; i < lineUps.Count; i++)
        {
            Destroy(lineUps[i].gameObject);
        }
        lineUps = new List<LineUpItemScript>();
        switchLineUp = -1;

        if (curQuestion.lineup != null)
        {
            for (int i = 0; i < curQuestion.lineup.Length; i++)
            {
                AddLineUpItem(curQuestion.lineup[i]);
            }
        }
    }

    public void CategorieClick(int collum)
    {
    }

    public void CloseSettings()
    {
        // Toggles the screen: shows it when hidden, hides it when shown.
        settingsScreen.SetActive(!settingsScreen.activeSelf);
    }
    #endregion

    #region LineUp
    void AddLineUpItem(string _text)
    {
        LineUpItemScript _item = Instantiate(lineUpPrefab, lineUpHolder).GetComponent<LineUpItemScript>();
        _item.lineUpInput.text = _text;
        // Set to Count before Add, so it equals the item's list position.
        _item.lineupIndex = lineUps.Count;
        _item.einfuegenButton.SetActive(false);
        lineUps.Add(_item);
    }

    public void AddLineUp()
    {
        AddLineUpItem("");
    }

    /// <summary>
    /// Removes the row and renumbers the rest, e.g. deleting 1 of rows 0 to 3 leaves rows 0 to 2.
    /// It also cancels a picked row, whose index may have shifted.
    /// </summary>
    public void DeleteLineUp(int _index)
    {
        Destroy(lineUps[_index].gameObject);
        lineUps.RemoveAt(_index);
        for (int i = 0; i < lineUps.Count; i++)
        {
            lineUps[i].lineupIndex = i;
            lineUps[i].einfuegenButton.SetActive(false);
        }
        switchLineUp = -1;
    }

    public void SwitchLineUp(int _index)
    {
        switchLineUp = _index;
        for (int i = 0; i < lineUps.Count; i++)
        {
            lineUps[i].einfuegenButton.SetActive(i != _index);
        }
    }

    /// <summary>
    /// Moves texts, not items. With texts A B C D, switchLineUp 0 and _index 2, removing A gives B
    /// C D and inserting at 2 gives B C A D.
    /// </summary>
    public void EinfuegenLineUp(int _index)
    {
        List<string> _texts = new List<string>();
        for (int i = 0; i < lineUps.Count; i++)
        {
            _texts.Add(lineUps[i].lineUpInput.text);
        }
        string _moved = _texts[switchLineUp];
        _texts.RemoveAt(switchLineUp);
        _texts.Insert(_index, _moved);

        for (int i = 0; i < lineUps.Count; i++)
        {
            lineUps[i].lineUpInput.text = _texts[i];
            lineUps[i].einfuegenButton.SetActive(false);
        }
        switchLineUp = -1;
    }
    #endregion

    #region Duel
    void AddDuelItem(Duel _duel)
    {
        DuelItemScript _item = Instantiate(duelPrefab, duelHolder).GetComponent<DuelItemScript>();
        // The label reads "<category name>: <points>", with points taken from the flat punkte
        // array at collum * rows + row; with 5 rows, collum 2 and row 3 it reads punkte[13].
        _item.StartUp(_duel.index, curBoard.categorieNames[_duel.collum] + ": " + curBoard.punkte[_duel.collum * curBoard.rows + _duel.row]);
        duels.Add(_item);
    }

    /// <summary>
    /// Replaces the answer items and the question text without saving first, so unsaved edits of
    /// the previously open duel are lost.
    /// </summary>
    public void OpenDuel(Duel _duel)
    {
        curDuel = _duel;
        duelQuestionInput.text = _duel.question;

        for (int i = 0; i < duelAntworten.Count; i++)
        {
            Destroy(duelAntworten[i].gameObject);
        }
        duelAntworten = new List<DuelAntwortItemScript>();
        switchAntwort = -1;

        for (int i = 0; i < _duel.phrases.Length; i++)
        {
            AddDuelAnswerItem(_duel.phrases[i]);
        }
    }

    public void AddDuel()
    {
        // A duel needs an open question, whose categorie and index become the duel's collum and
        // row.
        if (curQuestion == null) return;

        Duel _duel = new Duel();
        // The next index after the last one, matching the gap-free numbering.
        _duel.index = duels.Count;
        _duel.collum = curQuestion.categorie;
        _duel.row = curQuestion.index;
        _duel.question = "";
        _duel.phrases = new string[0];
        // Saved at once, unlike question edits.
        BoardSaver.SaveDuel(_duel);

        AddDuelItem(_duel);
        OpenDuel(_duel);
    }

    /// <summary>
    /// das Spiel liest die Duelle nach Index, daher rücken alle späteren Duelle einen Index nach vorne
    /// </summary>
    public void DeleteDuel(int _index)
    {
        // Deletes D-<index>.BLD, then works upward: each later duel is loaded, re-saved with index
        // i-1, its D-i.BLD file deleted and its item renumbered. Deleting duel 1 of duels 0 to 3
        // turns duels 2 and 3 into 1 and 2.
        string _duelPath = Application.persistentDataPath + "/Boards/" + curBoard.boardName + "/Duels/D-";
        File.Delete(_duelPath + _index + ".BLD");
        for (int i = _index + 1; i < duels.Count; i++)
        {
            Duel _duel = BoardSaver.LoadDuelFromIndex(i);
            _duel.index = i - 1;
            BoardSaver.SaveDuel(_duel);
            File.Delete(_duelPath + i + ".BLD");
            duels[i].SetIndex(i - 1);
        }
        Destroy(duels[_index].gameObject);
        duels.RemoveAt(_index);

        // Keeps the open duel in step. If it was the one deleted, it is closed so Save does not
        // write it again; if it came later, e.g. index 3 after deleting 1, it becomes 2.
        if (curDuel == null) return;
        if (curDuel.index == _index)
        {
            curDuel = null;
        }
        else if (curDuel.index > _index)
        {
            curDuel.index--;
        }
    }
    #endregion

    #region Duel Antworten
    void AddDuelAnswerItem(string _antwort)
    {
        DuelAntwortItemScript _item = Instantiate(duelAntwortPrefab, duelAntwortHolder).GetComponent<DuelAntwortItemScript>();
        // The index is the position the item is added at; its insert button stays hidden until
        // SwitchDuelAnswer.
        _item.StartUp(duelAntworten.Count, _antwort);
        _item.ShowEinfuegen(false);
        duelAntworten.Add(_item);
    }

    public void AddDuelAnswer()
    {
        AddDuelAnswerItem("");
    }

    public void DeleteDuelAnswer(int _index)
    {
        Destroy(duelAntworten[_index].gameObject);
        duelAntworten.RemoveAt(_index);
        for (int i = 0; i < duelAntworten.Count; i++)
        {
            duelAntworten[i].SetIndex(i);
            duelAntworten[i].ShowEinfuegen(false);
        }
        switchAntwort = -1;
    }

    public void SwitchDuelAnswer(int _index)
    {
        switchAntwort = _index;
        for (int i = 0; i < duelAntworten.Count; i++)
        {
            duelAntworten[i].ShowEinfuegen(i != _index);
        }
    }

    /// <summary>
    /// Same move as EinfuegenLineUp, but each item is reset by StartUp with its new index and text.
    /// </summary>
    public void EinfuegenDuelAnswer(int _index)
    {
        List<string> _texts = new List<string>();
        for (int i = 0; i < duelAntworten.Count; i++)
        {
            _texts.Add(duelAntworten[i].GetAntwortInput());
        }
        string _moved = _texts[switchAntwort];
        _texts.RemoveAt(switchAntwort);
        _texts.Insert(_index, _moved);

        for (int i = 0; i < duelAntworten.Count; i++)
        {
            duelAntworten[i].StartUp(i, _texts[i]);
            duelAntworten[i].ShowEinfuegen(false);
        }
        switchAntwort = -1;
    }
    #endregion

    /// <summary>
    /// speichert das Lineup der offenen Frage und das offene Duell
    /// </summary>
    public void Save()
    {
        if (curQuestion != null)
        {
            // The lineup is rebuilt from the rows' texts in list order, so earlier moves and
            // deletes take effect here.
            curQuestion.lineup = new string[lineUps.Count];
            for (int i = 0; i < lineUps.Count; i++)
            {
                curQuestion.lineup[i] = lineUps[i].lineUpInput.text;
            }
            BoardSaver.SaveQuestion(curQuestion);
        }

        if (curDuel != null)
        {
            curDuel.question = duelQuestionInput.text;
            curDuel.phrases = new string[duelAntworten.Count];
            for (int i = 0; i < duelAntworten.Count; i++)
            {
                curDuel.phrases[i] = duelAntworten[i].GetAntwortInput();
            }
            BoardSaver.SaveDuel(curDuel);
        }
    }
}

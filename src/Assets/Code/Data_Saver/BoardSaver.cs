/*
 * Stores a board as a folder: Board.txt holds the board as indented JSON,
 * Questions/Q-category-index.BLQ holds binary-serialized questions, and Duels/D-index.BLD holds
 * binary-serialized duels. The static path field is state shared by every method: SaveBoard or
 * LoadBoard set it, and SaveQuestion, SaveDuel, LoadQuestion and LoadDuelFromIndex build their
 * file names from it, so one of the first two must run before them. LoadBoard also migrates the
 * older BoardInfo.BLB format. Every binary read goes through a binder that limits which types the
 * stream may produce.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class BoardSaver : MonoBehaviour
{
    /// <summary>
    /// The current board folder, with no trailing slash, because every user appends "/..." itself.
    /// </summary>
    static string path;//path kann für aktuelles board gesetzt werden

    /// <summary>
    /// Resolves each type name found in a binary stream, ignoring the assembly name. It accepts the
    /// four game types by full name, then primitives, string and arrays of those; anything else
    /// throws, and the loaders' catch blocks turn that into a null result.
    /// </summary>
    sealed class SaveDataBinder : SerializationBinder
    {
        static readonly Type[] allowed = { typeof(Board), typeof(Question), typeof(Duel), typeof(QuestionType) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type _type in allowed)
                if (_type.FullName == typeName) return _type;

            // A null result from GetType falls through to the exception below.
            Type _system = Type.GetType(typeName);
            if (_system != null && (IsSimple(_system) || (_system.IsArray && IsSimple(_system.GetElementType()))))
                return _system;

            throw new SerializationException("Type not allowed: " + typeName);
        }

        static bool IsSimple(Type _type)
        {
            return _type.IsPrimitive || _type == typeof(string);
        }
    }

    public static void SaveBoard(BoardData _board)
    {
        path = Application.persistentDataPath + "/Boards/" + _board.boardName;//ohne "/" am ende!!!!!!!!! BEACHTEN!!!!!!

        SaveBoardToPath(_board, path);
    }
    public static void SaveBoardToPath(BoardData _board, string _path)
    {
        // The Questions and Duels subfolders are created only together with a new board folder;
        // the question and duel savers write into them but do not create folders.
        if (!Directory.Exists(_path))
        {
            Directory.CreateDirectory(_path);
            Directory.CreateDirectory(_path + "/Questions");
            Directory.CreateDirectory(_path + "/Duels");
        }

        // WriteAllText replaces any earlier Board.txt.
        string dataOutput = JsonUtility.ToJson(_board, true); // true für lesbar
        File.WriteAllText(_path + "/Board.txt", dataOutput);
    }

    public static void SaveQuestion(Question question)
    {
        SaveQuestionToPath(question, path + "/Questions");
    }
    public static void SaveQuestionToPath(Question question, string _path)
    {
        BinaryFormatter formatter = new BinaryFormatter();
        // Category 2 with index 3 gives Q-2-3.BLQ; FileMode.Create overwrites a question saved
        // earlier under the same pair.
        FileStream stream = new FileStream(_path + "/Q-" + question.categorie + "-" + question.index + ".BLQ", FileMode.Create);

        formatter.Serialize(stream, question);
        stream.Close();
    }

    public static void SaveDuel(Duel duel)
    {
        SaveDuelToPath(duel, path + "/Duels");
    }
    public static void SaveDuelToPath(Duel duel, string _path)
    {
        BinaryFormatter formatter = new BinaryFormatter();
        // Index 4 gives D-4.BLD, the same name that LoadDuelFromIndex builds.
        FileStream stream = new FileStream(_path + "/D-" + duel.index + ".BLD", FileMode.Create);

        formatter.Serialize(stream, duel);
        stream.Close();
    }

    #region Loading Data
    /// <summary>
    /// Sets the shared path first, so the LoadQuestion calls in OldToNew and any later index-based
    /// loads read from this board folder. Returns null when Board.txt cannot be read and there is
    /// no old file to convert.
    /// </summary>
    public static BoardData LoadBoard(string _path)
    {
        path = _path;
        Board _oldBoard = null;
        // The exception is discarded, so a missing or rejected BoardInfo.BLB just leaves _oldBoard
        // null and nothing is migrated.
        try
        {
            BinaryFormatter _formatter = new BinaryFormatter();
            _formatter.Binder = new SaveDataBinder();
            using FileStream _stream = new FileStream(path + "/BoardInfo.BLB", FileMode.Open);
            _oldBoard = _formatter.Deserialize(_stream) as Board;
            _stream.Close();
        }
        catch (Exception _e) { }

        BoardData board = null;
        try
        {
            // A missing or unreadable Board.txt ends in the catch and leaves board null.
            board = JsonUtility.FromJson<BoardData>(File.ReadAllText(_path + "/Board.txt"));

        }
        catch (Exception _e) { Debug.Log("Load failed"); }

        // The old file is deleted whenever it was read, even when Board.txt already existed and
        // the old data went unused.
        if (_oldBoard != null)
        {
            if (board == null)
            {
                board = OldToNew(_oldBoard);
                // Writes Board.txt straight away, so the next load takes the JSON route.
                SaveBoardToPath(board, path);
            }

            File.Delete(path + "/BoardInfo.BLB");
        }

        return board;
    }

    /// <summary>
    /// Copies the shared fields and fills in what the old format lacked: points come from each
    /// saved question, lastMultiplier becomes 2, doubleForLast moves to moreForLast, and the colors
    /// get fixed RGB defaults.
    /// </summary>
    static BoardData OldToNew(Board _board)
    {
        BoardData _new = new BoardData();

        _new.boardName = _board.boardName;
        _new.categorieNames = _board.categorieNames;
        _new.rows = _board.rows;
        // With 5 categories and 4 rows the grid has 20 cells; category 2, row 3 lands at 2*4+3 =
        // 11. A cell whose question is missing stays 0.
        _new.punkte = new int[_new.categorieNames.Length * _new.rows];
        for (int _c = 0; _c < _new.categorieNames.Length; _c++)
        {
            for (int _r = 0; _r < _new.rows; _r++)
            {
                Question _q = LoadQuestion("Q-" + _c + "-" + _r);
                if (_q != null) _new.punkte[_c * _new.rows + _r] = _q.wert;
            }

        }
        _new.finished = _board.finished;
        _new.ready = _board.ready;
        _new.teamModus = _board.teamModus;
        _new.team = _board.team;
        _new.strafeMultiplier = _board.strafeMultiplier;
        _new.lastMultiplier = 2;
        _new.moreForLast = _board.doubleForLast;
        _new.colorHeader = new float[] { 1, 1, 1 };
        _new.colorQuestion = new float[] { 1, 0.45f, 0.7f };
        _new.colorAnswered = new float[] { 0.4f, 0.4f, 0.4f };
        _new.colorDuelQuestion = new float[] { 0.8f, 0.7f, 0.1f };

        return _new;
    }

    /// <summary>
    /// _name carries no extension and is resolved under the shared path's Questions folder, for
    /// example "Q-1-0". A missing file, a rejected type or an object of another type all give null.
    /// </summary>
    public static Question LoadQuestion(string _name)
    {
        try
        {
            BinaryFormatter _formatter = new BinaryFormatter();
            _formatter.Binder = new SaveDataBinder();
            using FileStream _stream = new FileStream(path + "/Questions/" + _name + ".BLQ", FileMode.Open);
            Question _question = _formatter.Deserialize(_stream) as Question;
            _stream.Close();

            return _question;
        }
        catch (Exception _e) { }

        return null;
    }
    /// <summary>
    /// Same as LoadQuestion, but takes a full file path and ignores the shared path.
    /// </summary>
    public static Question LoadQuestionFromPath(string _path)
    {
        try
        {
            BinaryFormatter _formatter = new BinaryFormatter();
            _formatter.Binder = new SaveDataBinder();
            using FileStream _stream = new FileStream(_path, FileMode.Open);
            Question _question = _formatter.Deserialize(_stream) as Question;
            _stream.Close();

            return _question;
        }
        catch (Exception _e) { }

        return null;
    }

    /// <summary>
    /// Counterpart of SaveDuel: reads D-index.BLD under the shared path and returns null on any
    /// failure.
    /// </summary>
    public static Duel LoadDuelFromIndex(int _index)
    {
        try
        {
            BinaryFormatter _formatter = new BinaryFormatter();
            _formatter.Binder = new SaveDataBinder();
            using FileStream _stream = new FileStream(path + "/Duels/D-" + _index + ".BLD", FileMode.Open);
            Duel _duel = _formatter.Deserialize(_stream) as Duel;
            _stream.Close();

            return _duel;
        }
        catch (Exception _e) { }

        return null;
    }
    /// <summary>
    /// Full-path variant that does not depend on the shared path.
    /// </summary>
    public static Duel LoadDuelFromPath(string _path)
    {
        try
        {
            BinaryFormatter _formatter = new BinaryFormatter();
            _formatter.Binder = new SaveDataBinder();
            using FileStream _stream = new FileStream(_path, FileMode.Open);
            Duel _duel = _formatter.Deserialize(_stream) as Duel;
            _stream.Close();

            return _duel;
        }
        catch (Exception _e) { }

        return null;
    }
    #endregion
}

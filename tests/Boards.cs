using System.IO;
using System.Linq;

// boards made with the game's own BoardSaver, in a player's data folder
public static class Boards
{
    /// <summary>
    /// Each call makes a fresh temporary folder, so boards and saved files from one test never show
    /// up in another.
    /// </summary>
    public static string Root() => Directory.CreateTempSubdirectory("quiz-test").FullName;

    /// <summary>
    /// Two categories of two rows each. A question's value is punkte[c * 2 + r]; for example,
    /// category 1, row 0 gets 300.
    /// </summary>
    public static BoardData Make(string _root, string _player, string _name, bool _finished = true, bool _team = false, int _moreForLast = 0)
    {
        var _board = new BoardData
        {
            boardName = _name, categorieNames = new[] { "Tiere", "Orte" }, rows = 2, punkte = new[] { 100, 200, 300, 400 },
            finished = _finished, ready = new bool[4], teamModus = _team, team = new bool[2], strafeMultiplier = 0.5f,
            lastMultiplier = 2, moreForLast = _moreForLast, colorHeader = new[] { 1f, 1f, 1f }, colorQuestion = new[] { 0f, 0f, 1f },
            colorAnswered = new[] { 0.4f, 0.4f, 0.4f }, colorDuelQuestion = new[] { 0.8f, 0.7f, 0.1f },
        };
        // Boards live under <root>/<player>/Boards/<name>. The game's board lists and the file
        // assertions in the tests read from this folder.
        string _path = Path.Combine(_root, _player, "Boards", _name);
        BoardSaver.SaveBoardToPath(_board, _path);
        for (int c = 0; c < 2; c++)
            for (int r = 0; r < 2; r++)
                Save(_path, new Question { categorie = c, index = r, wert = _board.punkte[c * 2 + r], type = QuestionType.Buzzer, mediaSize = new int[4],
                    question = "Frage " + c + "-" + r, answer = "Antwort " + c + "-" + r });
        return _board;
    }

    // a board with a question of each type: buzzer with all media, guess, lineup, map, trust buzzer with media over 200000 bytes, teamoji
    public static string Spiel(string _root, string _player, bool _team = false)
    {
        // Make first writes a two-category board with four questions. The board is then saved
        // again at the same path with three categories and six values, and all six questions below
        // replace or add to Make's four.
        string _path = Path.Combine(_root, _player, "Boards", "Spiel");
        BoardData _board = Make(_root, _player, "Spiel", true, _team, 2);
        _board.categorieNames = new[] { "Tiere", "Orte", "Musik" };
        _board.punkte = new[] { 100, 200, 300, 400, 500, 600 };
        BoardSaver.SaveBoardToPath(_board, _path);
        // Wav(20) holds 20 * 8000 = 160000 samples, which is 320000 data bytes. That is over the
        // 200000 bytes the trust buzzer question needs.
        byte[] _png = Media.Png(), _wav = Media.Wav(0.5f), _big = Media.Wav(20);
        Question Q(int c, int r, QuestionType _type) => new Question { categorie = c, index = r, wert = _board.punkte[c * 2 + r], type = _type, mediaSize = new int[4],
            question = "Frage " + c + "-" + r, answer = "Antwort " + c + "-" + r };
        Question _buzzer = Q(0, 0, QuestionType.Buzzer);
        (_buzzer.image, _buzzer.audio, _buzzer.answerImage, _buzzer.answerAudio) = (_png, _wav, _png, _wav);
        // The four sizes follow the order image, audio, answer image, answer audio, as the tuple
        // above assigns them.
        _buzzer.mediaSize = new[] { _png.Length, _wav.Length, _png.Length, _wav.Length };
        Question _lineup = Q(1, 0, QuestionType.Lineup);
        _lineup.lineup = new[] { "eins", "zwei", "drei" };
        Question _map = Q(1, 1, QuestionType.Map);
        (_map.image, _map.mediaSize, _map.coords) = (_png, new[] { _png.Length, 0, 0, 0 }, new[] { 30, 5 });
        Question _trust = Q(2, 0, QuestionType.TrustBuzzer);
        (_trust.audio, _trust.image, _trust.mediaSize) = (_big, _png, new[] { _png.Length, _big.Length, 0, 0 });
        foreach (Question _q in new[] { _buzzer, Q(0, 1, QuestionType.Guess), _lineup, _map, _trust, Q(2, 1, QuestionType.Teamoji) })
            Save(_path, _q);
        Save(_path, new Duel { index = 0, collum = 0, row = 1, question = "Nenne Tiere", phrases = new[] { "Hund", "Katze", "Maus" } });
        Save(_path, new Duel { index = 1, collum = 2, row = 0, question = "Nenne Lieder", phrases = new[] { "Lied" } });
        return _path;
    }

    /// <summary>
    /// Questions and duels go into subfolders of the board folder, so BoardSaver reads them back
    /// from &lt;board&gt;/Questions and &lt;board&gt;/Duels.
    /// </summary>
    public static void Save(string _path, Question _question) => BoardSaver.SaveQuestionToPath(_question, _path + "/Questions");
    public static void Save(string _path, Duel _duel) => BoardSaver.SaveDuelToPath(_duel, _path + "/Duels");
}

public static class Media
{
    /// <summary>
    /// This file must be copied to the test output folder under data.
    /// </summary>
    public static byte[] Png() => File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "data", "map.png"));

    // a PCM WAV of 16-bit mono samples
    public static byte[] Wav(float _seconds, int _frequency = 8000)
    {
        // The cast truncates. Wav(0.5) gives 4000 samples, so 8000 data bytes and a file of 8044
        // bytes.
        int _samples = (int)(_seconds * _frequency);
        var _stream = new MemoryStream();
        var _w = new BinaryWriter(_stream);
        // The RIFF size counts everything after its own field: the 36 header bytes that follow
        // plus 2 bytes per sample.
        _w.Write("RIFF"u8.ToArray()); _w.Write(36 + _samples * 2); _w.Write("WAVEfmt "u8.ToArray());
        // The fields are format chunk size 16, PCM 1, one channel, sample rate, byte rate (rate *
        // 2 for 16-bit mono), block align 2 and 16 bits.
        _w.Write(16); _w.Write((short)1); _w.Write((short)1); _w.Write(_frequency); _w.Write(_frequency * 2); _w.Write((short)2); _w.Write((short)16);
        _w.Write("data"u8.ToArray()); _w.Write(_samples * 2);
        // This is a sawtooth with a peak of 99 * 300 = 29700, which stays inside a short.
        for (int i = 0; i < _samples; i++) _w.Write((short)(i % 100 * 300));
        return _stream.ToArray();
    }
}

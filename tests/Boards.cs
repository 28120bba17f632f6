using System.IO;
using System.Linq;

// boards made with the game's own BoardSaver, in a player's data folder
public static class Boards
{
    public static string Root() => Directory.CreateTempSubdirectory("quiz-test").FullName;

    public static BoardData Make(string _root, string _player, string _name, bool _finished = true, bool _team = false, int _moreForLast = 0)
    {
        var _board = new BoardData
        {
            boardName = _name, categorieNames = new[] { "Tiere", "Orte" }, rows = 2, punkte = new[] { 100, 200, 300, 400 },
            finished = _finished, ready = new bool[4], teamModus = _team, team = new bool[2], strafeMultiplier = 0.5f,
            lastMultiplier = 2, moreForLast = _moreForLast, colorHeader = new[] { 1f, 1f, 1f }, colorQuestion = new[] { 0f, 0f, 1f },
            colorAnswered = new[] { 0.4f, 0.4f, 0.4f }, colorDuelQuestion = new[] { 0.8f, 0.7f, 0.1f },
        };
        string _path = Path.Combine(_root, _player, "Boards", _name);
        BoardSaver.SaveBoardToPath(_board, _path);
        for (int c = 0; c < 2; c++)
            for (int r = 0; r < 2; r++)
                Save(_path, new Question { categorie = c, index = r, wert = _board.punkte[c * 2 + r], type = QuestionType.Buzzer, mediaSize = new int[4],
                    question = "Frage " + c + "-" + r, answer = "Antwort " + c + "-" + r });
        return _board;
    }

    public static void Save(string _path, Question _question) => BoardSaver.SaveQuestionToPath(_question, _path + "/Questions");
    public static void Save(string _path, Duel _duel) => BoardSaver.SaveDuelToPath(_duel, _path + "/Duels");
}

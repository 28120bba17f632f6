using System.IO;
using System.Linq;
using Xunit;

public class EditorTests
{
    /// <summary>
    /// Quiz's question 0-0 becomes a lineup a, b, c. Three duels D0 to D2 are saved at column i %
    /// 2, row 1.
    /// </summary>
    static Play Board(out string _path)
    {
        var _play = new Play();
        Boards.Make(_play.root, "Ann", "Quiz");
        _path = Path.Combine(_play.root, "Ann", "Boards", "Quiz");
        Boards.Save(_path, new Question { categorie = 0, index = 0, wert = 100, type = QuestionType.Lineup, mediaSize = new int[4], question = "Ordne", lineup = new[] { "a", "b", "c" } });
        for (int i = 0; i < 3; i++)
            Boards.Save(_path, new Duel { index = i, collum = i % 2, row = 1, question = "D" + i, phrases = new[] { "x" + i } });
        return _play;
    }

    const string Open = "peer Ann\n@0 click MainMenue.OpenCreateScene\n@0 click CreateScript.BoardClick Quiz\n@0 click CreateScript.QuestionClick 0 0\n";

    /// <summary>
    /// Cuts the field name and a space off each line, so "lineUpInput [a]" gives "[a]".
    /// </summary>
    static string[] Inputs(string _show, string _field) => Play.Lines(_show, _field).Select(_l => _l.Substring(_field.Length + 1)).ToArray();

    [Fact]
    public void EditALineupAndPlayIt()
    {
        // The edits run a,b,c → a,b,c,d → a,c,d → a moved to row 2 → c,d,a. Two ShowNextLineUp
        // clicks reveal c and d. The host sees a still in red, and Ben sees only the two revealed
        // items.
        Play _play = Board(out _).Run(Open + "@0 click LineUpItemScript#2.AddLineUp\n@0 type LineUpItemScript#3.lineUpInput d\n@0 click LineUpItemScript#1.DeleteLineUP\n"
            + "@0 click LineUpItemScript#0.SwitchLineUP\n@0 click LineUpItemScript#2.LineUpEinfuegen\n@0 click CreateScript.Save\n");
        _play.Run(Play.Lobby("Ben") + Play.Jokers + "@0 click LobbyHandler.StartGame\n@0 click BoardButtonScript#0.Click\n@0 click QuestionHandler.ShowQuestionPanel\n"
            + "@0 click QuestionHandler.ShowNextLineUp\n@0 click QuestionHandler.ShowNextLineUp\n@0 show\n@1 show\n");
        Assert.Equal(new[] { "lineupPrefab(Clone) \"c\" #000000", "lineupPrefab(Clone) \"d\" #000000", "lineupPrefab(Clone) \"a\" #FF0000" },
            Play.Lines(_play.Show("Ann"), "lineupPrefab").Take(3));
        Assert.Equal(new[] { "lineupPrefab(Clone) \"c\"", "lineupPrefab(Clone) \"d\"" }, Play.Lines(_play.Show("Ben"), "lineupPrefab"));
    }

    [Theory]
    [InlineData(0, 2, "[b] [c] [a]")]
    [InlineData(2, 0, "[c] [a] [b]")]
    [InlineData(1, 1, "[a] [b] [c]")]
    public void SwitchThenInsert(int _picked, int _place, string _order)
    {
        // Picking the same row as the insert place leaves the order as it was.
        Play _play = Board(out _).Run(Open + "@0 click LineUpItemScript#" + _picked + ".SwitchLineUP\n@0 show\n@0 click LineUpItemScript#" + _place + ".LineUpEinfuegen\n@0 show\n");
        // While a row is picked, only the other two rows offer an insert button.
        Assert.Equal(2, Play.Lines(_play.Show("Ann", 0), "einfuegenButton").Length);
        Assert.Equal(_order, string.Join(" ", Inputs(_play.Show("Ann"), "lineUpInput")));
        Assert.Empty(Play.Lines(_play.Show("Ann"), "einfuegenButton"));
    }

    [Fact]
    public void DeleteInTheMiddleKeepsTheRowsPlaces()
    {
        // after deleting b, the row of c is row 1: deleting row 1 again removes c
        Play _play = Board(out _).Run(Open + "@0 click LineUpItemScript#1.DeleteLineUP\n@0 click LineUpItemScript#1.DeleteLineUP\n@0 show\n");
        Assert.Equal(new[] { "[a]" }, Inputs(_play.Show("Ann"), "lineUpInput"));
    }

    [Fact]
    public void EditDuelsAndListThemInTheGame()
    {
        // The new duel is saved at the open question 0-0. Its answers end up as zwei, eins after
        // the switch. Deleting D1 then renumbers the files and indexes: D0, D2, Neu become D-0,
        // D-1, D-2.
        Play _play = Board(out string _path).Run(Open + "@0 click DuelItemScript#0.AddDuel\n@0 click CreateScript.AddDuelAnswer\n@0 click DuelAntwortItemScript#0.AddAntwort\n"
            + "@0 type DuelAntwortItemScript#0.antwortInput eins\n@0 type DuelAntwortItemScript#1.antwortInput zwei\n@0 type CreateScript.duelQuestionInput Neu\n"
            + "@0 click DuelAntwortItemScript#1.SwitchAntwort\n@0 click DuelAntwortItemScript#0.AntwortEinfuegen\n@0 click CreateScript.Save\n"
            + "@0 click DuelItemScript#1.OpenDuel\n@0 show\n@0 click DuelItemScript#1.DeleteDuel\n");
        Assert.Equal(new[] { "[x1]" }, Inputs(_play.Show("Ann"), "antwortInput"));
        Assert.Equal(3, Directory.GetFiles(_path + "/Duels").Length);
        Duel _neu = BoardSaver.LoadDuelFromPath(_path + "/Duels/D-2.BLD");
        Assert.Equal(("Neu", 2, 0, 0), (_neu.question, _neu.index, _neu.collum, _neu.row));
        Assert.Equal(new[] { "zwei", "eins" }, _neu.phrases);
        Assert.Equal(new[] { "D0", "D2", "Neu" }, Enumerable.Range(0, 3).Select(i => BoardSaver.LoadDuelFromPath(_path + "/Duels/D-" + i + ".BLD").question));
        Assert.Equal(new[] { 0, 1, 2 }, Enumerable.Range(0, 3).Select(i => BoardSaver.LoadDuelFromPath(_path + "/Duels/D-" + i + ".BLD").index));

        _play.Run(Play.Lobby("Ben") + Play.Jokers + "@0 click LobbyHandler.StartGame\n@0 click DuelHandler.DuelClick\n@0 show\n");
        // D0 and D2 sit at column 0, row 1, which is worth 200. Neu sits at column 0, row 0, which
        // is worth 100.
        Assert.Equal(new[] { "duelName \"Tiere: 200\"", "duelName \"Tiere: 200\"", "duelName \"Tiere: 100\"" }, Play.Lines(_play.Show("Ann"), "duelName"));
    }

    [Fact]
    public void AnotherBoardClosesTheOpenQuestionAndDuel()
    {
        // Quiz's lineup question and duel are not saved into Teams; with no question open, AddDuel adds nothing
        Play _play = Board(out _);
        string _teams = Path.Combine(_play.root, "Ann", "Boards", "Teams");
        Boards.Make(_play.root, "Ann", "Teams", true, true);
        Boards.Save(_teams, new Duel { index = 0, collum = 1, row = 1, question = "T0", phrases = new[] { "y" } });
        _play.Run(Open + "@0 click DuelItemScript#0.OpenDuel\n@0 click CreateScript.BoardClick Teams\n@0 click CreateScript.Save\n@0 click CreateScript.AddDuel\n@0 show\n");
        Assert.Equal(QuestionType.Buzzer, BoardSaver.LoadQuestionFromPath(_teams + "/Questions/Q-0-0.BLQ").type);
        Assert.Equal(new[] { "T0" }, Directory.GetFiles(_teams + "/Duels").Select(_d => BoardSaver.LoadDuelFromPath(_d).question));
        Assert.Empty(Inputs(_play.Show("Ann"), "lineUpInput"));
    }

    [Fact]
    public void DeletedDuelsItemsOpenTheMovedDuels()
    {
        // After D0 is deleted, item #1 holds D2.
        Play _play = Board(out _).Run(Open + "@0 click DuelItemScript#0.DeleteDuel\n@0 click DuelItemScript#1.OpenDuel\n@0 show\n");
        Assert.Contains("duelQuestionInput [D2]", _play.Show("Ann"));
        Assert.Equal(2, Play.Lines(_play.Show("Ann"), "duelName").Length);
    }
}

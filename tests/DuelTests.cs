using System.IO;
using System.Linq;
using Xunit;

public class DuelTests
{
    /// <summary>
    /// These are the colours the show output gives for a player's side in a duel.
    /// </summary>
    const string Ready = "#33E633", Deactive = "#4C4C4C";

    static Play Spiel(bool _team, out string _script, params string[] _players)
    {
        var _play = new Play();
        Boards.Spiel(_play.root, "Ann", _team);
        _script = Play.Lobby(_players) + Play.Jokers + "@0 click LobbyHandler.StartGame\n";
        return _play;
    }

    /// <summary>
    /// Takes the quoted score from each client_PunkteTxt line; a line with "-300" in quotes yields
    /// -300.
    /// </summary>
    static string[] Punkte(string _show) => Play.Lines(_show, "client_PunkteTxt").Select(_l => _l.Split(' ')[1].Trim('"')).ToArray();

    /// <summary>
    /// Opens the duel list, picks the first duel, then the first two players.
    /// </summary>
    const string Duel = "@0 click DuelHandler.DuelClick\n@0 click DuelItemScript#0.ChooseDuel\n@0 click PlayerDuellItemScript#0.ChoosePlayer\n@0 click PlayerDuellItemScript#1.ChoosePlayer\n";

    [Fact]
    public void PlayADuel()
    {
        // DuelClick has already run here, so the script goes on from the duel pick. A stake of 0
        // must keep the settings panel open; only the stake of 300 starts the duel.
        Play _play = Spiel(false, out string _s, "Ben", "Cid").Run(_s + "@0 click DuelHandler.DuelClick\n@0 show\n" + Duel.Substring(Duel.IndexOf("@0 click DuelItem"))
            + "@0 type DuelHandler.einsatzInput 0\n@0 click DuelHandler.StartDuel\n@0 show\n@0 type DuelHandler.einsatzInput 300\n@0 click DuelHandler.StartDuel\n"
            + "@0 click DuelHandler.SelectStarter true\n@1 show\n@0 click DuelAntwortItemScript#1.Reveal\n@2 show\n@0 click DuelAntwortItemScript#0.Reveal\n@0 show\n@1 show\n"
            + "@0 click DuelHandler.WrongAnswerDuel\n@0 click DuelHandler.CloseDuel\n@2 show\n");
        // Duel 0 sits at column 0, row 1, so it is worth punkte[1] = 200 ("Tiere"). Duel 1 sits at
        // column 2, row 0, so it is worth punkte[4] = 500 ("Musik").
        Assert.Equal(new[] { "duelName \"Tiere: 200\"", "duelName \"Musik: 500\"" }, Play.Lines(_play.Show("Ann", 0), "duelName"));
        Assert.Equal(new[] { "playerName \"Ben\"", "playerName \"Cid\"" }, Play.Lines(_play.Show("Ann", 0), "playerName"));
        Assert.Contains("settingsPanel", _play.Show("Ann", 1));
        Assert.Contains("nameTxt \"Tiere: 200\"", _play.Show("Ann", 1));
        Assert.Contains("client_Question \"Nenne Tiere\"", _play.Show("Ben", 0));
        Assert.Contains("client_PlayerLinks " + Ready, _play.Show("Ben", 0));
        Assert.Contains("client_PlayerRechts " + Ready, _play.Show("Cid", 0));
        // Only the revealed answer, Katze, is listed on Cid's side at this point.
        Assert.Equal(new[] { "client_AnswerPrefab(Clone) \"Katze\"" }, Play.Lines(_play.Show("Cid", 0), "client_AnswerPrefab"));
        Assert.Contains("host_PlayerLinks " + Ready, _play.Show("Ann"));
        Assert.Contains("client_PlayerLinks " + Ready, _play.Show("Ben", 1));
        Assert.Equal(new[] { "-300", "300" }, Punkte(_play.Show("Cid")));
        Assert.Contains("client_boardPanel", _play.Show("Cid"));
    }

    [Theory]
    [InlineData("true", "-300", "300")]
    [InlineData("false", "300", "-300")]
    public void TheOneAtTurnLosesTheStake(string _links, string _left, string _right)
    {
        // The stake is typed as -300, yet the one at turn loses 300 and the other gains 300.
        Play _play = Spiel(false, out string _s, "Ben", "Cid").Run(_s + Duel + "@0 type DuelHandler.einsatzInput -300\n@0 click DuelHandler.StartDuel\n"
            + "@0 click DuelHandler.SelectStarter " + _links + "\n@0 click DuelHandler.WrongAnswerDuel\n@0 click DuelHandler.CloseDuel\n@1 show\n");
        Assert.Equal(new[] { _left, _right }, Punkte(_play.Show("Ben")));
    }

    [Fact]
    public void DrawInTeamsAfterAThirdPick()
    {
        // Ben, Cid, then Dan: Ben is dropped; Cid's team and Dan's team each get half the stake
        Play _play = Spiel(true, out string _s, "Ben", "Cid", "Dan", "Eve").Run(_s + Duel + "@0 click PlayerDuellItemScript#2.ChoosePlayer\n@0 show\n"
            + "@0 type DuelHandler.einsatzInput 301\n@0 click DuelHandler.StartDuel\n@0 click DuelHandler.DrawDuel\n@0 click DuelHandler.CloseDuel\n@4 show\n");
        // The first four playerName lines are skipped; the two after them must be the chosen pair.
        Assert.Equal(new[] { "playerName \"Cid\"", "playerName \"Dan\"" }, Play.Lines(_play.Show("Ann"), "playerName").Skip(4));
        Assert.Equal(new[] { "150", "150" }, Punkte(_play.Show("Eve")));
    }

    [Fact]
    public void ForcedDuelTimerIsAWrongAnswer()
    {
        // A one-second forced timer and a wait of 2 let the time run out. With SelectStarter
        // false, Cid is at turn and loses the stake.
        Play _play = Spiel(false, out string _s, "Ben", "Cid").Run(_s + Duel + "@0 type DuelHandler.einsatzInput 100\n@0 click DuelHandler.StartDuel\n@0 click DuelHandler.SelectStarter false\n"
            + "@0 click DuelHandler.ForceTimerToggle true\n@0 type DuelHandler.customTimerInput 1\n@0 click DuelHandler.StartTimer -1\n@1 show\nwait 2\n@0 click DuelHandler.CloseDuel\n@1 show\n");
        Assert.Contains("client_TimerSlider =1/1", _play.Show("Ben", 0));
        Assert.Equal(new[] { "100", "-100" }, Punkte(_play.Show("Ben")));
    }

    [Fact]
    public void TheDuelListIsTheBoardsInPlay()
    {
        // another board without duels, after Cid has left: the list holds no duels and the players in the game
        var _play = new Play();
        Boards.Spiel(_play.root, "Ann");
        Boards.Make(_play.root, "Ann", "Quiz");
        var _boards = Directory.GetDirectories(Path.Combine(_play.root, "Ann", "Boards")).Select(Path.GetFileName).ToList();
        // Board items follow the order the directories are listed in, so the indexes are looked up
        // rather than fixed.
        _play.Run(Play.Lobby("Ben", "Cid", "Dan") + "@0 click BoardItemScript#" + _boards.IndexOf("Spiel") + ".Click\n@0 click LobbyHandler.StartGame\n@0 click DuelHandler.DuelClick\n"
            + "@0 click DuelHandler.CloseDuel\n@2 click ConnectHandler.Leave\n@0 click BoardHandler.AnotherBoard\n@0 click BoardItemScript#" + _boards.IndexOf("Quiz") + ".Click\n"
            + "@0 click LobbyHandler.StartGame\n@0 click DuelHandler.DuelClick\n@0 show\n");
        Assert.Empty(Play.Lines(_play.Show("Ann"), "duelName"));
        // Cid left before the second board, so only Ben and Dan are offered.
        Assert.Equal(new[] { "playerName \"Ben\"", "playerName \"Dan\"" }, Play.Lines(_play.Show("Ann"), "playerName"));
    }

    [Fact]
    public void DuelAndEndPanelsHideWhatTheyHold()
    {
        // the duel's controls and lists go with the host's duel panel, the end panel with the board, a winner text with its win panel
        Play _play = Spiel(false, out string _s, "Ben", "Cid").Run(_s + Duel + "@0 type DuelHandler.einsatzInput 100\n@0 click DuelHandler.StartDuel\n@0 click DuelHandler.CloseDuel\n"
            + "@0 show\n@1 show\n@0 click BoardHandler.ShowWinner\n@0 click BoardHandler.OpenEndBoard\n@0 click BoardHandler.AnotherBoard\n@0 show\n@0 click LobbyHandler.StartGame\n@0 show\n@1 show\n");
        // DuelHandler directly followed by AudioHandler means nothing under the duel panel is
        // shown.
        Assert.Contains("DuelHandler\nAudioHandler\n", _play.Show("Ann", 0));
        Assert.Contains("DuelHandler\nAudioHandler\n", _play.Show("Ben", 0));
        Assert.DoesNotContain("endBoardPanel", _play.Show("Ann", 1));
        Assert.DoesNotContain("winnerText", _play.Show("Ann", 2));
        Assert.DoesNotContain("winnerText", _play.Show("Ben", 1));
    }

    [Fact]
    public void RejoinedPlayerPlaysTheNextBoard()
    {
        Play _play = Spiel(false, out string _s, "Ben", "Cid").Run(_s + "@2 click ConnectHandler.Leave\n@0 invite @2\n@0 click BoardHandler.AnotherBoard\n@0 click LobbyHandler.StartGame\n@2 show\n");
        Assert.Contains("client_boardPanel", _play.Show("Cid"));
    }

    [Fact]
    public void EndOfABoardAndAnotherBoard()
    {
        // Item 1 is Cid, so Cid gets 500 and is the winner. Ben's joker #4 is set to 3. Both must
        // carry over into the next game on the same board.
        Play _play = Spiel(false, out string _s, "Ben", "Cid").Run(_s + "@0 type PlayerItemScript#1.host_PunkteInput 500\n@0 click PlayerItemScript#1.PunkteInputChanged\n"
            + "@0 type PlayerItemScript#0.host_JokerAnz#4 3\n@0 click PlayerItemScript#0.JokerInputChanged 4\n@0 click BoardHandler.OpenEndBoard\n@0 show\n@0 click BoardHandler.BackToBoard\n@0 show\n"
            + "@0 click BoardHandler.OpenEndBoard\n@0 click BoardHandler.ShowWinner\n@1 show\n@0 click BoardHandler.BackToBoardFromWin\n@1 show\n@0 click BoardHandler.AnotherBoard\n@0 show\n@1 show\n"
            + "@0 click BoardItemScript#0.Click\n@0 click LobbyHandler.StartGame\n@2 show\n");
        Assert.Contains("endBoardPanel", _play.Show("Ann", 0));
        Assert.DoesNotContain("endBoardPanel", _play.Show("Ann", 1));
        Assert.Contains("client_winnerText \"Cid\"", _play.Show("Ben", 0));
        Assert.Contains("client_isWinnerText \"IS THE WINNER\"", _play.Show("Ben", 0));
        Assert.DoesNotContain("client_WinPanel", _play.Show("Ben", 1));
        Assert.Contains("host_lobbyPanel", _play.Show("Ann", 2));
        Assert.DoesNotContain("gameSettings", _play.Show("Ann", 2));
        Assert.Contains("client_lobbyPanel", _play.Show("Ben", 2));
        // Board 0 is Spiel, which has six questions.
        Assert.Equal(6, Play.Lines(_play.Show("Cid"), "wertText").Length);
        Assert.Equal(new[] { "0", "500" }, Punkte(_play.Show("Cid")));
        Assert.Equal("client_JokerAnz#4 \"3x\"", Play.Lines(_play.Show("Cid"), "client_JokerAnz#4").First());
    }

    [Theory]
    [InlineData(false, "Ben,Cid,Dan", "0,500,500", "Cid & Dan", "ARE THE WINNERS")]
    [InlineData(true, "Ben,Cid,Dan", "0,500", "Dan", "IS THE WINNER")]
    [InlineData(true, "Ben,Cid,Dan,Eve", "500,500", "Ben & Cid & Dan & Eve", "ARE THE WINNERS")]
    public void WinnerText(bool _team, string _players, string _punkte, string _winner, string _isWinner)
    {
        string[] _p = _punkte.Split(',');
        // Types one score per player item, or per team in team mode. Equal top scores name every
        // winner, joined with " & ".
        Play _play = Spiel(_team, out string _s, _players.Split(',')).Run(_s + string.Concat(_p.Select((_v, i) =>
            "@0 type PlayerItemScript#" + i + ".host_PunkteInput " + _v + "\n@0 click PlayerItemScript#" + i + ".PunkteInputChanged\n")) + "@0 click BoardHandler.ShowWinner\n@1 show\n@0 show\n");
        Assert.Contains("client_winnerText \"" + _winner + "\"", _play.Show("Ben"));
        Assert.Contains("client_isWinnerText \"" + _isWinner + "\"", _play.Show("Ben"));
        Assert.Contains("host_winnerText \"" + _winner + "\"", _play.Show("Ann"));
    }

    [Fact]
    public void RejoinAndPlayOn()
    {
        // Cid answers the first question correctly and gets 100, leaves, and is invited back. He
        // must then see that score, Ben's three jokers and the answered question, and be able to
        // guess on the next question.
        Play _play = Spiel(false, out string _s, "Ben", "Cid").Run(_s + "@0 click BoardButtonScript#0.Click\n@0 click QuestionHandler.ShowQuestionPanel\n@2 click QuestionHandler.Buzzer\n"
            + "@0 click QuestionHandler.Correct\n@0 click QuestionHandler.EndQuestion\n@0 click QuestionHandler.CloseQuestion\n@0 type PlayerItemScript#0.host_JokerAnz#4 3\n"
            + "@0 click PlayerItemScript#0.JokerInputChanged 4\n@2 click ConnectHandler.Leave\n@2 show\n@0 show\n@0 invite @2\n@2 show\n"
            + "@0 click BoardButtonScript#1.Click\n@0 click QuestionHandler.ShowQuestionPanel\n@2 type QuestionHandler.guessInput 12\n@2 click QuestionHandler.ChangeTextFieldInput\n@0 show\n");
        Assert.Contains("MainMenue", _play.Show("Cid", 0));
        // Cid keeps his item while away during the game, so the host still lists two names.
        Assert.Equal(2, Play.Lines(_play.Show("Ann", 0), "nameTexts#0").Length);
        string _cid = _play.Show("Cid");
        Assert.DoesNotContain("loadingScreen", _cid);
        Assert.Equal(new[] { "0", "100" }, Punkte(_cid));
        Assert.Equal("client_JokerAnz#4 \"3x\"", Play.Lines(_cid, "client_JokerAnz#4").First());
        // The second background is the answered question's colour: 0.4 * 255 = 102 = 0x66 on each
        // channel.
        Assert.Equal("background #666666", Play.Lines(_cid, "background #").Skip(1).First());
        Assert.Contains("schaetzAntwort \"12\"", Play.Item(_play.Show("Ann"), "Cid"));
    }

    [Fact]
    public void PlayersLeftDuringTheGameAreDroppedWhenTheBoardCloses()
    {
        Play _play = Spiel(false, out string _s, "Ben", "Cid", "Dan").Run(_s + "@2 click ConnectHandler.Leave\n@0 show\n@0 click BoardHandler.CloseBoard\n@0 show\n@1 show\n");
        // Dan's leaving is still listed until the board closes.
        Assert.Equal(3, Play.Lines(_play.Show("Ann", 0), "nameTexts#0").Length);
        Assert.Equal(new[] { "nameTexts#0 \"Ben\"", "nameTexts#0 \"Dan\"" }, Play.Lines(_play.Show("Ann"), "nameTexts#0"));
        Assert.Equal(new[] { "nameTexts#0 \"Ben\"", "nameTexts#0 \"Dan\"" }, Play.Lines(_play.Show("Ben"), "nameTexts#0"));
    }

    [Fact]
    public void TheHostLeaves()
    {
        Play _play = Spiel(false, out string _s, "Ben", "Cid").Run(_s + "@0 click ConnectHandler.Leave\n@0 show\n@1 show\n@2 show\n");
        foreach (string _peer in new[] { "Ann", "Ben", "Cid" })
            Assert.Contains("MainMenue", _play.Show(_peer));
    }
}

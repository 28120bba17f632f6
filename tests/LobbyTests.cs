/*
 * Drives the main menu and lobby through scripted runs of Play. Each test builds a fresh root with
 * boards, runs one script of peer, click, invite, type and show commands, then checks what each
 * peer's show printed or which files are left in the root. Peers are numbered by the order of
 * their peer lines, so @0 is the first one declared. Play.Run fails on any "Exception" in the
 * output and, unless its second argument is false, on any line starting with "! ". Show picks one
 * of a peer's shows by index, counting from the end when the index is negative.
 */
using System.IO;
using System.Linq;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Gives Ann three boards in a fresh root. The tests below show that Draft, made with false, is
    /// left out of the host's board list, and that Teams is the board that locks team mode on.
    /// </summary>
    static Play Host(bool _withBoards = true)
    {
        var _play = new Play();
        if (_withBoards)
        {
            Boards.Make(_play.root, "Ann", "Quiz");
            Boards.Make(_play.root, "Ann", "Teams", true, true);
            Boards.Make(_play.root, "Ann", "Draft", false);
        }
        return _play;
    }

    [Fact]
    public void HostGameListsTheFinishedBoards()
    {
        // Only Quiz and Teams are listed, in that order, so Draft is filtered out.
        Play _play = Host().Run("peer Ann\n@0 click MainMenue.HostGame\n@0 show\n");
        string _ann = _play.Show("Ann");
        Assert.Contains("host_lobbyPanel", _ann);
        Assert.Equal(new[] { "boardNameText \"Quiz\"", "boardNameText \"Teams\"" }, Play.Lines(_ann, "boardNameText"));
    }

    [Fact]
    public void HostGameWithoutAFinishedBoardStaysInTheMenu()
    {
        // With Host(false), Draft is Ann's only board, so hosting must neither announce "Lobby
        // Created" nor leave the menu for a loading screen.
        Play _play = Host(false);
        Boards.Make(_play.root, "Ann", "Draft", false);
        _play.Run("peer Ann\n@0 click MainMenue.HostGame\n@0 show\n");
        Assert.DoesNotContain("Lobby Created", _play.output);
        Assert.Contains("MainMenue", _play.Show("Ann"));
        Assert.DoesNotContain("loadingScreen", _play.Show("Ann"));
    }

    [Fact]
    public void JoinAFriendsLobbyFromTheList()
    {
        // Show index 0 is Ben's view of the lobby list before he joins. His last show, after
        // JoinLobby, must hold both the name input and the client lobby panel.
        Play _play = Host().Run("peer Ann\npeer Ben\n@0 click MainMenue.HostGame\n@1 click MainMenue.OpenLobbies\n@1 show\n@1 click LobbyItemScript.JoinLobby\n@1 show\n");
        Assert.Contains("nameText \"Ann's Lobby\"", _play.Show("Ben", 0));
        Assert.Contains("nameInputPanel", _play.Show("Ben"));
        Assert.Contains("client_lobbyPanel", _play.Show("Ben"));
    }

    [Fact]
    public void OtherHostsLobbiesStayHidden()
    {
        // Cid, unlike the others, is declared with a trailing @1, and his lobby list then reports
        // that no friend lobby was found.
        Play _play = Host().Run("peer Ann\npeer Ben\npeer Cid @1\n@0 click MainMenue.HostGame\n@2 click MainMenue.OpenLobbies\n@2 show\n");
        Assert.Contains("joinLoading \"No Friend Lobbies found...\"", _play.Show("Cid"));
        Assert.DoesNotContain("Ann's Lobby", _play.Show("Cid"));
    }

    [Fact]
    public void AcceptAFriendsInvite()
    {
        // An invite alone is enough to bring Ben to the name input, and the output logs the join
        // request.
        Play _play = Host().Run("peer Ann\npeer Ben\n@0 click MainMenue.HostGame\n@0 invite @1\n@1 show\n");
        Assert.Contains("Request to join Lobby", _play.output);
        Assert.Contains("nameInputPanel", _play.Show("Ben"));
    }

    [Fact]
    public void ImportBoardsNewAndOld()
    {
        // Builds three boards and an empty folder under root/ext, then imports each into Zoe's
        // boards. The line after each UploadBoard click is read as the folder path.
        Play _play = Host(false);
        string _ext = Path.Combine(_play.root, "ext");
        Boards.Make(_play.root, "ext", "Neu");
        // Duels are saved with indexes 3 and 7. The asserts below expect D-1.BLD to hold the D7
        // duel, with its index changed to 1.
        Boards.Save(_ext + "/Boards/Neu", new Duel { index = 3, collum = 0, row = 1, question = "D3", phrases = new[] { "a" } });
        Boards.Save(_ext + "/Boards/Neu", new Duel { index = 7, collum = 1, row = 0, question = "D7", phrases = new[] { "b" } });
        // old boards, one of them with a question file missing
        foreach (string _old in new[] { "Alt", "Teil" })
        {
            // Old-format boards have no Board.txt, only a binary BoardInfo.BLB for 2 categories of
            // 2 rows, which makes 4 questions. Teil also loses its Q-1-1.BLQ, so 3 of its
            // questions are left.
            Boards.Make(_play.root, "ext", _old);
            File.Delete(_ext + "/Boards/" + _old + "/Board.txt");
            if (_old == "Teil") File.Delete(_ext + "/Boards/Teil/Questions/Q-1-1.BLQ");
            using var _s = new FileStream(_ext + "/Boards/" + _old + "/BoardInfo.BLB", FileMode.Create);
#pragma warning disable SYSLIB0011
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(_s, new Board { boardName = _old, categorieNames = new[] { "A", "B" }, rows = 2, finished = true, doubleForLast = 1 });
#pragma warning restore SYSLIB0011
        }
        // Leer has no board files, and the asserts expect it to be skipped: Zoe ends up with
        // exactly Alt, Neu and Teil.
        Directory.CreateDirectory(_ext + "/Leer");

        _play.Run("peer Zoe\n@0 click MainMenue.UploadBoard\n" + _ext + "/Boards/Neu\n@0 click MainMenue.UploadBoard\n" + _ext + "/Boards/Alt\n"
            + "@0 click MainMenue.UploadBoard\n" + _ext + "/Boards/Teil\n@0 click MainMenue.UploadBoard\n" + _ext + "/Leer\n@0 click MainMenue.HostGame\n@0 show\n");
        string _boards = Path.Combine(_play.root, "Zoe", "Boards");
        // Directory.GetDirectories gives no fixed order, so the names are sorted before comparing.
        Assert.Equal(new[] { "Alt", "Neu", "Teil" }, Directory.GetDirectories(_boards).Select(Path.GetFileName).OrderBy(_n => _n));
        Assert.Equal(3, Directory.GetFiles(_boards + "/Teil/Questions").Length);
        // Teil's missing question shows up as a 0 in the last slot of punkte, while Alt, with all
        // four files, gets 100, 200, 300 and 400.
        Assert.Equal(new[] { 100, 200, 300, 0 }, BoardSaver.LoadBoard(_boards + "/Teil").punkte);
        Assert.Equal("D7", BoardSaver.LoadDuelFromPath(_boards + "/Neu/Duels/D-1.BLD").question);
        Assert.Equal(1, BoardSaver.LoadDuelFromPath(_boards + "/Neu/Duels/D-1.BLD").index);
        Assert.Equal(4, Directory.GetFiles(_boards + "/Alt/Questions").Length);
        Assert.Equal(new[] { 100, 200, 300, 400 }, BoardSaver.LoadBoard(_boards + "/Alt").punkte);
        Assert.Equal(new[] { "boardNameText \"Neu\"", "boardNameText \"Alt\"", "boardNameText \"Teil\"" }.OrderBy(_n => _n), Play.Lines(_play.Show("Zoe"), "boardNameText").OrderBy(_n => _n));
    }

    [Fact]
    public void MenuPanelsAndQuit()
    {
        // Runs with the clean check off, so lines starting with "! " may appear. The four shows
        // are taken after OpenSettings, OpenLobbies, CloseLobbyWindow and Quit, in that order,
        // which is what indices 0 to 2 below refer to.
        Play _play = Host().Run("peer Ann\n@0 click MainMenue.OpenSettings\n@0 show\n@0 click MainMenue.CloseSettings\n@0 click MainMenue.OpenLobbies\n@0 show\n"
            + "@0 click MainMenue.CloseLobbyWindow\n@0 show\n@0 click MainMenue.Quit\n@0 show\n", false);
        Assert.Contains("settingsScreen", _play.Show("Ann", 0));
        Assert.DoesNotContain("settingsScreen", _play.Show("Ann", 1));
        Assert.Contains("joinPanel", _play.Show("Ann", 1));
        Assert.DoesNotContain("joinPanel", _play.Show("Ann", 2));
        Assert.Contains("Ann's game is closed", _play.output);
    }

    [Fact]
    public void OpenTheBoardEditor()
    {
        // Opening the editor must replace the main menu rather than stack on it.
        Play _play = Host().Run("peer Ann\n@0 click MainMenue.OpenCreateScene\n@0 show\n");
        Assert.Contains("CreateScript", _play.Show("Ann"));
        Assert.DoesNotContain("MainMenue", _play.Show("Ann"));
    }

    [Fact]
    public void EnterTheLobbyWithAName()
    {
        // Play.Lobby makes Ann peer 0, Ben 1 and Cid 2. The host and both players must list only
        // the two named players, in join order, and Cid must be past the name input and see the
        // chosen board.
        Play _play = Host().Run(Play.Lobby("Ben", "Cid") + "@0 show\n@1 show\n@2 show\n");
        Assert.Equal(new[] { "nameTexts#0 \"Ben\"", "nameTexts#0 \"Cid\"" }, Play.Lines(_play.Show("Ann"), "nameTexts#0"));
        Assert.Equal(new[] { "nameTexts#0 \"Ben\"", "nameTexts#0 \"Cid\"" }, Play.Lines(_play.Show("Ben"), "nameTexts#0"));
        Assert.Equal(new[] { "nameTexts#0 \"Ben\"", "nameTexts#0 \"Cid\"" }, Play.Lines(_play.Show("Cid"), "nameTexts#0"));
        Assert.Contains("boardNameText \"Quiz\"", _play.Show("Cid"));
        Assert.DoesNotContain("nameInputPanel", _play.Show("Cid"));
    }

    [Fact]
    public void ChooseATeamBoard()
    {
        // BoardItemScript#1 is the second listed board, Teams. Choosing it locks the team toggle
        // on, switches both sides to team panels, and places the chosen marker after the Teams
        // entry in Ann's show.
        Play _play = Host().Run(Play.Lobby("Ben") + "@0 click BoardItemScript#1.Click\n@0 show\n@1 show\n");
        string _ann = _play.Show("Ann");
        Assert.Contains("teamToggle on locked", _ann);
        Assert.Contains("host_TeamPanel", _ann);
        Assert.True(_ann.IndexOf("choosenMarker") > _ann.IndexOf("\"Teams\""));
        Assert.Contains("boardNameText \"Teams\"", _play.Show("Ben"));
        Assert.Contains("client_TeamPanel", _play.Show("Ben"));
    }

    [Fact]
    public void TeamModeAndSwitchingPlayers()
    {
        // Starting from Ben, Cid, Dan, team mode plus switches on items 0 and 2 must leave the
        // order Dan, Cid, Ben, the same on the host and on Dan's screen.
        Play _play = Host().Run(Play.Lobby("Ben", "Cid", "Dan") + "@0 click LobbyHandler.TeamToggle true\n@0 click PlayerItemScript#0.SwitchClick 0\n"
            + "@0 click PlayerItemScript#2.SwitchClick 2\n@0 show\n@3 show\n");
        string[] _order = { "nameTexts#0 \"Dan\"", "nameTexts#0 \"Cid\"", "nameTexts#0 \"Ben\"" };
        Assert.Equal(_order, Play.Lines(_play.Show("Ann"), "nameTexts#0"));
        Assert.Equal(_order, Play.Lines(_play.Show("Dan"), "nameTexts#0"));
        Assert.Contains("client_TeamPanel", _play.Show("Dan"));
    }

    [Fact]
    public void KickAPlayerInTeamMode()
    {
        // after a switch, the third slot holds Ben: kicking it sends Ben back and drops his slot, not another one
        Play _play = Host().Run(Play.Lobby("Ben", "Cid", "Dan") + "@0 click LobbyHandler.TeamToggle true\n@0 click PlayerItemScript#0.SwitchClick 0\n"
            + "@0 click PlayerItemScript#2.SwitchClick 2\n@0 click PlayerItemScript#2.KickPlayer\n@0 show\n@1 show\n@2 show\n");
        // Ben is back in the main menu, and Dan and Cid keep their switched order on both the host
        // and Cid.
        Assert.Contains("MainMenue", _play.Show("Ben"));
        Assert.Equal(new[] { "nameTexts#0 \"Dan\"", "nameTexts#0 \"Cid\"" }, Play.Lines(_play.Show("Ann"), "nameTexts#0"));
        Assert.Equal(new[] { "nameTexts#0 \"Dan\"", "nameTexts#0 \"Cid\"" }, Play.Lines(_play.Show("Cid"), "nameTexts#0"));
    }

    [Fact]
    public void KickInSoloModeAfterAKick()
    {
        // after Ben is kicked, the second item is Dan's
        Play _play = Host().Run(Play.Lobby("Ben", "Cid", "Dan") + "@0 click PlayerItemScript#0.KickPlayer\n@0 click PlayerItemScript#1.KickPlayer\n@0 show\n@2 show\n@3 show\n");
        // Dan is back in the menu, and Cid is the only player left on both screens.
        Assert.Contains("MainMenue", _play.Show("Dan"));
        Assert.Equal(new[] { "nameTexts#0 \"Cid\"" }, Play.Lines(_play.Show("Ann"), "nameTexts#0"));
        Assert.Equal(new[] { "nameTexts#0 \"Cid\"" }, Play.Lines(_play.Show("Cid"), "nameTexts#0"));
    }

    [Fact]
    public void APlayerLeavesTheLobby()
    {
        // Peer 1, Ben, leaves on his own. The others keep their relative order on the host and on
        // Dan.
        Play _play = Host().Run(Play.Lobby("Ben", "Cid", "Dan") + "@1 click ConnectHandler.Leave\n@0 show\n@3 show\n");
        Assert.Equal(new[] { "nameTexts#0 \"Cid\"", "nameTexts#0 \"Dan\"" }, Play.Lines(_play.Show("Ann"), "nameTexts#0"));
        Assert.Equal(new[] { "nameTexts#0 \"Cid\"", "nameTexts#0 \"Dan\"" }, Play.Lines(_play.Show("Dan"), "nameTexts#0"));
    }

    [Fact]
    public void StartTheGame()
    {
        // Dan is invited after the lobby is filled but never submits a name, so the started game
        // has only Ben and Cid, and Dan's last show is the main menu. Play.Jokers sets joker
        // inputs 0 to 4 to 1, 0, 2, 0, 1.
        Play _play = Host().Run(Play.Lobby("Ben", "Cid") + "peer Dan\n@0 invite @3\n" + Play.Jokers + "@0 click LobbyHandler.StartGame\n@0 show\n@2 show\n@3 show\n");
        foreach (string _peer in new[] { "Ann", "Cid" })
        {
            string _show = _play.Show(_peer);
            // Both the host and a player see the started board: two categories, four values from
            // 100 to 400, and four blue backgrounds.
            Assert.Equal(new[] { "nameText \"Tiere\"", "nameText \"Orte\"" }, Play.Lines(_show, "nameText "));
            Assert.Equal(new[] { "wertText \"100\"", "wertText \"200\"", "wertText \"300\"", "wertText \"400\"" }, Play.Lines(_show, "wertText"));
            Assert.Equal(4, Play.Lines(_show, "background #0000FF").Length);
        }
        // Lines ending in "[]" are skipped, leaving one points input per player, each starting at
        // 0.
        Assert.Equal(new[] { "host_PunkteInput [0]", "host_PunkteInput [0]" }, Play.Lines(_play.Show("Ann"), "host_PunkteInput [").Where(_l => !_l.EndsWith("[]")));
        Assert.Equal(new[] { "[2]", "[2]" }, Play.Lines(_play.Show("Ann"), "host_JokerAnz#2").Where(_l => !_l.EndsWith("[]")).Select(_l => _l.Split(' ')[1]));
        // Cid sees the nonzero jokers #0, #2 and #4 as 1x, 2x and 1x first, matching the Jokers
        // script.
        Assert.Equal(new[] { "client_JokerAnz#0 \"1x\"", "client_JokerAnz#2 \"2x\"", "client_JokerAnz#4 \"1x\"" }, Play.Lines(_play.Show("Cid"), "client_JokerAnz").Take(3));
        Assert.Contains("MainMenue", _play.Show("Dan"));
    }

    [Fact]
    public void JokerInputsStartAtZero()
    {
        // an emptied input counts no jokers
        Play _play = Host().Run(Play.Lobby("Ben") + "@0 type LobbyHandler.jokerInputs#0 \n@0 type LobbyHandler.jokerInputs#2 2\n@0 click LobbyHandler.StartGame\n@1 show\n");
        Assert.Equal(new[] { "client_JokerAnz#2 \"2x\"" }, Play.Lines(_play.Show("Ben"), "client_JokerAnz"));
    }
}

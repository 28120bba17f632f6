/*
 * Plays question rounds on the board that Boards.Spiel builds for Ann. The players join through
 * Play.Lobby, the jokers are set, and the game starts before each test appends clicks, typing,
 * mouse moves and waits. Peers are numbered Ann 0, Ben 1, Cid 2, and in team mode also Dan 3 and
 * Eve 4. Open selects a board button and shows its question panel. The asserts read colours,
 * texts, positions and points from each peer's shows, in order.
 */
using System.IO;
using System.Linq;
using Xunit;

public class QuestionTests
{
    /// <summary>
    /// Hex colours a buzzer image takes when ready, deactivated or pressed. Ready also marks whose
    /// turn it is on the backgrounds#0 lines.
    /// </summary>
    const string Ready = "#33E633", Deactive = "#4C4C4C", Pressed = "#FF8000";

    // Ann hosts the board of every question type; Ben and Cid (and in team mode Dan and Eve) play
    static Play Spiel(bool _team, out string _script)
    {
        // The script is handed back unrun through the out parameter, so a test can change the
        // board's files before calling Run.
        var _play = new Play();
        Boards.Spiel(_play.root, "Ann", _team);
        _script = (_team ? Play.Lobby("Ben", "Cid", "Dan", "Eve") : Play.Lobby("Ben", "Cid")) + Play.Jokers + "@0 click LobbyHandler.StartGame\n";
        return _play;
    }

    /// <summary>
    /// The tests use button 0 for a buzzer question, 1 for a guess, 2 for a lineup, 3 for a map and
    /// 4 for a long sound.
    /// </summary>
    static string Open(int _button) => "@0 click BoardButtonScript#" + _button + ".Click\n@0 click QuestionHandler.ShowQuestionPanel\n";

    [Fact]
    public void OpenAQuestion()
    {
        // Show 0 comes after button 0 alone, without ShowQuestionPanel. The host sees the question
        // and answer in red (#FF0000), the audio buttons, and a 40x20 image in a 1000x500
        // container. Show 1, after closing and opening button 2, has the red lineup and no audio
        // button.
        Play _play = Spiel(false, out string _s).Run(_s + "@0 click BoardButtonScript#0.Click\n@0 show\n@0 click QuestionHandler.CloseQuestion\n@0 click BoardButtonScript#2.Click\n@0 show\n");
        string _ann = _play.Show("Ann", 0);
        foreach (string _line in new[] { "host_CategorieText \"Tiere\"", "host_WertText \"100\"", "host_QuestionText \"Frage 0-0\" #FF0000", "host_AnswerText \"Antwort 0-0\" #FF0000",
            "questionAudioBtn", "answerAudioBtn", "showQuestionBtn", "host_ImageContainer size 1000x500 image 40x20" })
            Assert.Contains(_line, _ann);
        Assert.Equal(new[] { "lineupPrefab(Clone) \"eins\" #FF0000", "lineupPrefab(Clone) \"zwei\" #FF0000", "lineupPrefab(Clone) \"drei\" #FF0000" },
            Play.Lines(_play.Show("Ann"), "lineupPrefab"));
        Assert.DoesNotContain("questionAudioBtn", _play.Show("Ann"));
    }

    [Fact]
    public void PanelsHideWhatTheyHold()
    {
        // the show buttons wait for the players; an answer, a timer's text and the question's controls go with their panels
        Play _play = Spiel(false, out string _s).Run(_s + "@0 click BoardButtonScript#0.Click\n@0 show\n@0 click QuestionHandler.ShowQuestionPanel\n@0 click QuestionHandler.ShowAnswerTxt\n"
            + "@0 click QuestionHandler.StartTimer 1\nwait 2\n@1 show\n@0 click QuestionHandler.EndQuestion\n@0 click QuestionHandler.CloseQuestion\n@0 show\n" + Open(1) + "@1 show\n");
        // No show-question-text button before the panel is shown to the players.
        Assert.DoesNotContain("showQuestionTextBtn", _play.Show("Ann", 0));
        Assert.Contains("client_AnswerTxt \"Antwort 0-0\"", _play.Show("Ben", 0));
        Assert.DoesNotContain("client_TimerText", _play.Show("Ben", 0));
        // After closing, no element is printed between the two handlers on either side.
        Assert.Contains("QuestionHandler\nDuelHandler\n", _play.Show("Ann", 1));
        Assert.Contains("QuestionHandler\nDuelHandler\n", _play.Show("Ben", 1));
        Assert.DoesNotContain("client_AnswerTxt", _play.Show("Ben", 1));
    }

    [Fact]
    public void ShowItToThePlayers()
    {
        // A guess question gives the player an empty guess input and no buzzer.
        Play _play = Spiel(false, out string _s).Run(_s + Open(1) + "@0 show\n@1 show\n");
        Assert.Contains("allShowBtns", _play.Show("Ann"));
        Assert.Contains("client_CategorieText \"Tiere\"", _play.Show("Ben"));
        Assert.Contains("guessInput []", _play.Show("Ben"));
        Assert.DoesNotContain("buzzerImg", _play.Show("Ben"));
    }

    [Fact]
    public void LargeMediaGoInChunks()
    {
        // Question 4's 20 s sound arrives in chunks, so Cid starts at 0% loading, yet the sound
        // plays and his buzzer is ready.
        Play _play = Spiel(false, out string _s).Run(_s + Open(4) + "@0 click QuestionHandler.PlayQuestionSound 30\n@0 show\n@2 show\n");
        Assert.Contains("allShowBtns", _play.Show("Ann"));
        Assert.Contains("loadingText \"0%\"", _play.Show("Cid"));
        Assert.Contains("mediaSource plays wav 20s", _play.Show("Cid"));
        Assert.Contains("buzzerImg " + Ready, _play.Show("Cid"));
    }

    [Theory]
    [InlineData(200000, false)]
    [InlineData(200001, true)]
    public void ChunksOnlyOver200000Bytes(int _size, bool _chunked)
    {
        Play _play = Spiel(false, out string _s);
        // Replaces the question in category 2, index 1, with an image of _size bytes. The two
        // InlineData rows put the chunking threshold between 200000 bytes, with no loading text,
        // and 200001 bytes, which starts at 0%.
        Boards.Save(Path.Combine(_play.root, "Ann", "Boards", "Spiel"), new Question { categorie = 2, index = 1, wert = 600, image = new byte[_size], mediaSize = new[] { _size, 0, 0, 0 } });
        _play.Run(_s + Open(5) + "@1 show\n");
        Assert.Equal(_chunked, _play.Show("Ben").Contains("loadingText \"0%\""));
        Assert.Contains("buzzerImg " + Ready, _play.Show("Ben"));
    }

    [Fact]
    public void BuzzerRound()
    {
        // Ben buzzes before Cid, so Ann decides on Ben and Cid's buzzer goes grey. Incorrect costs
        // Ben 50 on this 100-point question, and his second buzz does not reopen the decision
        // panel. KeinAbzug then drops Cid's buzz without changing points, and Cid's next buzz
        // judged Correct gives him 100, for a final -50 and 100.
        Play _play = Spiel(false, out string _s).Run(_s + Open(0) + "@1 click QuestionHandler.Buzzer\n@2 click QuestionHandler.Buzzer\n@0 show\n@2 show\n"
            + "@0 click QuestionHandler.Incorrect\n@1 click QuestionHandler.Buzzer\n@0 show\n@2 click QuestionHandler.Buzzer\n@0 click QuestionHandler.KeinAbzug\n"
            + "@2 click QuestionHandler.Buzzer\n@0 click QuestionHandler.Correct\n@1 show\n");
        Assert.Contains("correctnessDeciderPanel", _play.Show("Ann", 0));
        Assert.Contains("buzzerImg " + Deactive, _play.Show("Cid"));
        Assert.Equal(new[] { "[-50]", "[0]" }, Play.Lines(_play.Show("Ann", 1), "host_PunkteInput [").Where(_l => !_l.EndsWith("[]")).Select(_l => _l.Split(' ')[1]));
        Assert.DoesNotContain("correctnessDeciderPanel", _play.Show("Ann", 1));
        Assert.Equal(new[] { "\"-50\"", "\"100\"" }, Play.Lines(_play.Show("Ben"), "client_PunkteTxt").Select(_l => _l.Split(' ')[1]));
        Assert.Contains("client_AnswerTxt \"Antwort 0-0\"", _play.Show("Ben"));
    }

    [Fact]
    public void LockBuzzerToggles()
    {
        // LockBuzzer on item 1 greys out Cid's buzzer, and his buzz then opens no decision panel.
        // A second LockBuzzer unlocks it, and his next buzz shows as pressed.
        Play _play = Spiel(false, out string _s).Run(_s + Open(0) + "@0 click PlayerItemScript#1.LockBuzzer\n@2 show\n@2 click QuestionHandler.Buzzer\n@0 show\n"
            + "@0 click PlayerItemScript#1.LockBuzzer\n@2 click QuestionHandler.Buzzer\n@2 show\n");
        Assert.Contains("buzzerImg " + Deactive, _play.Show("Cid", 0));
        Assert.DoesNotContain("correctnessDeciderPanel", _play.Show("Ann"));
        Assert.Contains("buzzerImg " + Pressed, _play.Show("Cid", 1));
    }

    [Fact]
    public void GuessRoundInTeams()
    {
        // Dan submits 42 for his team, and teammate Eve sees the input locked at 42. Ben types 7
        // without submitting, and EndQuestion still records it as his answer while removing his
        // input. The host lists only 42 among its answers, and GivePoints on item 1 gives Dan's
        // team the 200.
        Play _play = Spiel(true, out string _s).Run(_s + Open(1) + "@3 type QuestionHandler.guessInput 42\n@3 click QuestionHandler.ChangeTextFieldInput\n"
            + "@3 click QuestionHandler.SelectInput true\n@4 show\n@1 type QuestionHandler.guessInput 7\n@0 click QuestionHandler.EndQuestion\n@1 show\n"
            + "@0 click PlayerItemScript#1.ShowAnswer\n@0 click PlayerItemScript#1.GivePoints\n@2 show\n@0 show\n");
        Assert.Contains("guessInput [42] locked", _play.Show("Eve"));
        Assert.DoesNotContain("guessInput", _play.Show("Ben"));
        Assert.Equal(new[] { "schaetzAntwort \"7\"" }, Play.Lines(_play.Show("Ben"), "schaetzAntwort"));
        Assert.Equal(new[] { "schaetzAntwort \"42\"" }, Play.Lines(_play.Show("Ann"), "schaetzAntwort"));
        Assert.Contains("schaetzAntwort \"42\"", Play.Item(_play.Show("Cid"), "Dan"));
        Assert.Equal(new[] { "\"0\"", "\"200\"" }, Play.Lines(_play.Show("Cid"), "client_PunkteTxt").Select(_l => _l.Split(' ')[1]));
    }

    [Theory]
    [InlineData(false, 2, "schaetzAntwort \"6.708204\"", 1)]
    [InlineData(true, 3, "schaetzAntwort \"6.708204\"", 1)]
    public void MapRound(bool _team, int _player, string _distance, int _item)
    {
        // a click 100,-50 from the centre of the 1000x500 picture of a 40x20 image is pixel 24,8; the answer is 30,5
        Play _play = Spiel(_team, out string _s).Run(_s + Open(3) + "@0 click QuestionHandler.ShowQuestionImage\n@0 show\n@" + _player + " mouse 100 -50\n@" + _player + " click QuestionHandler.PressImage\n@0 show\n"
            + "@0 click QuestionHandler.EndQuestion\n@0 click QuestionHandler.ShowAnswerMarker\n@0 click PlayerItemScript#" + _item + ".ShowAnswer\n@1 show\n" + (_team ? "@4 show\n" : ""));
        // The answer pixel 30,5 maps back to the container at (30-20)*25 = 250 and (10-5)*25 = 125
        // upward, hence 250,-125. The guess at 24,8 is 6 and 3 pixels away, and sqrt(45) =
        // 6.708204.
        Assert.Contains("host_Marker at 250,-125", _play.Show("Ann", 0));
        string _host = _play.Show("Ann");
        Assert.Contains(_distance, Play.Item(_host, _team ? "Dan" : "Cid"));
        Assert.Contains("markerPrefab(Clone) at 100,-50", _host);
        Assert.Contains("client_Marker at 250,-125", _play.Show("Ben"));
        Assert.Contains("markerPrefab(Clone) at 100,-50", _play.Show("Ben"));
        if (_team) Assert.Contains("markerPrefab(Clone) at 100,-50", _play.Show("Eve"));
    }

    [Fact]
    public void LineupRevealedOneAtATime()
    {
        // Each ShowNextLineUp reveals one more entry to Ben: one after the first click, all three
        // after the third. The host's next button is gone once nothing is left.
        Play _play = Spiel(false, out string _s).Run(_s + Open(2) + "@0 click QuestionHandler.ShowNextLineUp\n@1 show\n@0 click QuestionHandler.ShowNextLineUp\n"
            + "@0 click QuestionHandler.ShowNextLineUp\n@0 show\n@1 show\n");
        Assert.Equal(new[] { "lineupPrefab(Clone) \"eins\"" }, Play.Lines(_play.Show("Ben", 0), "lineupPrefab"));
        Assert.Equal(3, Play.Lines(_play.Show("Ben"), "lineupPrefab").Length);
        Assert.DoesNotContain("showNextLineupBtn", _play.Show("Ann"));
    }

    [Fact]
    public void ShowTextsAndImages()
    {
        // Ben's four shows are: nothing yet; question text and image; image hidden; image and
        // answer text. The host's texts turn from red to black once shown.
        Play _play = Spiel(false, out string _s).Run(_s + Open(0) + "@1 show\n@0 click QuestionHandler.ShowQuestionTxt\n@0 click QuestionHandler.ShowQuestionImage\n@1 show\n"
            + "@0 click QuestionHandler.HideImage\n@1 show\n@0 click QuestionHandler.ShowAnswerImage\n@0 click QuestionHandler.ShowAnswerTxt\n@1 show\n@0 show\n");
        Assert.DoesNotContain("client_QuestionTxt", _play.Show("Ben", 0));
        Assert.Contains("client_QuestionTxt \"Frage 0-0\"", _play.Show("Ben", 1));
        Assert.Contains("client_ImageContainer size 1000x500 image 40x20", _play.Show("Ben", 1));
        Assert.DoesNotContain("client_ImageContainer", _play.Show("Ben", 2));
        Assert.Contains("client_ImageContainer size 1000x500 image 40x20", _play.Show("Ben", 3));
        Assert.Contains("client_AnswerTxt \"Antwort 0-0\"", _play.Show("Ben", 3));
        Assert.Contains("host_QuestionText \"Frage 0-0\" #000000", _play.Show("Ann"));
        Assert.Contains("host_AnswerText \"Antwort 0-0\" #000000", _play.Show("Ann"));
    }

    [Fact]
    public void Sounds()
    {
        // The custom length 0.25 with PlayQuestionSound -1 plays a 0.5 s wav that is over by 0.3 s
        // later. StopCMD halts the answer sound at once, and the buzzer and correct sounds reach
        // Cid.
        Play _play = Spiel(false, out string _s).Run(_s + Open(0) + "@0 type QuestionHandler.customQuestionAudioInput 0.25\n@0 click QuestionHandler.PlayQuestionSound -1\n@1 show\n"
            + "wait 0.3\n@1 show\n@0 click QuestionHandler.PlayAnswerSound 5\n@0 click AudioHandler.StopCMD\n@1 show\n@1 click QuestionHandler.Buzzer\n@0 click QuestionHandler.Correct\n@2 show\n");
        Assert.Contains("mediaSource plays wav 0.5s", _play.Show("Ben", 0));
        Assert.DoesNotContain("plays wav", _play.Show("Ben", 1));
        Assert.DoesNotContain("plays wav", _play.Show("Ben", 2));
        Assert.Contains("soundSource plays buzzerSound 1s plays correctSound 1s", _play.Show("Cid"));
    }

    [Fact]
    public void Timer()
    {
        // A custom 3 s timer started with -1 shows slider 2 and text "3" after one second and
        // vanishes once stopped. With the forced timer on, a 1 s timer replaces the end button
        // with the close button.
        Play _play = Spiel(false, out string _s).Run(_s + Open(0) + "@0 type QuestionHandler.customTimerInput 3\n@0 click QuestionHandler.StartTimer -1\nwait 1\n@2 show\n"
            + "@0 click QuestionHandler.StopTimer\nwait 3\n@2 show\n@0 show\n@0 click QuestionHandler.ForceTimerToggle true\n@0 click QuestionHandler.StartTimer 1\nwait 2\n@0 show\n");
        Assert.Contains("client_TimerSlider =2", _play.Show("Cid", 0));
        Assert.Contains("client_TimerText \"3\"", _play.Show("Cid", 0));
        Assert.DoesNotContain("client_TimerSlider", _play.Show("Cid", 1));
        Assert.Contains("endQuestionBtn", _play.Show("Ann", 0));
        Assert.DoesNotContain("endQuestionBtn", _play.Show("Ann", 1));
        Assert.Contains("closeQuestionBtn", _play.Show("Ann", 1));
    }

    [Fact]
    public void ForcedTimerJudgesAnOpenBuzzIncorrect()
    {
        // When a forced timer runs out with Ben's buzz still open, the buzz counts as incorrect
        // (-50), and the end button remains.
        Play _play = Spiel(false, out string _s).Run(_s + Open(0) + "@0 click QuestionHandler.ForceTimerToggle true\n@1 click QuestionHandler.Buzzer\n"
            + "@0 click QuestionHandler.StartTimer 1\nwait 2\n@0 show\n");
        Assert.Equal(new[] { "[-50]", "[0]" }, Play.Lines(_play.Show("Ann"), "host_PunkteInput [").Where(_l => !_l.EndsWith("[]")).Select(_l => _l.Split(' ')[1]));
        Assert.Contains("endQuestionBtn", _play.Show("Ann"));
    }

    [Fact]
    public void EndAndCloseWithTheLastMultiplier()
    {
        // Opens and closes buttons 0 to 3. The Substring drops the first round because button 0
        // has already been played just before.
        string _four = string.Concat(Enumerable.Range(0, 4).Select(i => Open(i) + "@0 click QuestionHandler.EndQuestion\n@0 click QuestionHandler.CloseQuestion\n"));
        Play _play = Spiel(false, out string _s).Run(_s + "@0 click BoardHandler.SelectRandomCaller\n@1 show\n" + Open(0) + "@0 click QuestionHandler.EndQuestion\n@0 click QuestionHandler.CloseQuestion\n@1 show\n"
            + _four.Substring(_four.IndexOf("@0 click BoardButtonScript#1")) + "@1 show\n" + Open(4) + "@1 click QuestionHandler.Buzzer\n@0 click QuestionHandler.Incorrect\n@1 show\n");
        // Exactly one turn background is Ready after SelectRandomCaller, and it moves after a
        // round. A played button turns #666666. The x2 text appears only after the four rounds,
        // and an incorrect buzz on button 4 then leaves Ben at -500.
        string[] Turn(string _show) => Play.Lines(_show, "backgrounds#0");
        Assert.Single(Turn(_play.Show("Ben", 0)), _l => _l.EndsWith(Ready));
        Assert.NotEqual(Turn(_play.Show("Ben", 0)), Turn(_play.Show("Ben", 1)));
        Assert.Equal("background #666666", Play.Lines(_play.Show("Ben", 1), "background ").Where(_l => _l != "background #FFFFFF").First());
        Assert.DoesNotContain("client_MultiText", _play.Show("Ben", 1));
        Assert.Contains("client_MultiText \"x2\"", _play.Show("Ben", 2));
        Assert.Contains("client_PunkteTxt \"-500\"", _play.Show("Ben", 3));
    }

    [Fact]
    public void PointsAndJokersByTheHost()
    {
        // Ann sets Cid's points (item 1) to 777 and Ben's joker #2 (item 0) to 0. Cid sees both
        // changes while his own joker #2 stays at 2x.
        Play _play = Spiel(false, out string _s).Run(_s + "@0 type PlayerItemScript#1.host_PunkteInput 777\n@0 click PlayerItemScript#1.PunkteInputChanged\n"
            + "@0 type PlayerItemScript#0.host_JokerAnz#2 0\n@0 click PlayerItemScript#0.JokerInputChanged 2\n@2 show\n");
        Assert.Equal(new[] { "\"0\"", "\"777\"" }, Play.Lines(_play.Show("Cid"), "client_PunkteTxt").Select(_l => _l.Split(' ')[1]));
        Assert.Equal(new[] { "client_JokerAnz#2 \"0x\"", "client_JokerAnz#2 \"2x\"" }, Play.Lines(_play.Show("Cid"), "client_JokerAnz#2"));
        Assert.Single(Play.Lines(_play.Show("Cid"), "client_Joker#2"));
    }

    [Fact]
    public void TeamChat()
    {
        // Ben writes on item 0 and Eve on item 1. Only Cid receives "hallo" and Dan receives "hi",
        // and Ben's own screen shows no message.
        Play _play = Spiel(true, out string _s).Run(_s + "@1 click PlayerItemScript#0.MsgInputChanged hallo\n@4 click PlayerItemScript#1.MsgInputChanged hi\n@2 show\n@3 show\n@1 show\n");
        Assert.Contains("msgs#0 \"hallo\"", _play.Show("Cid"));
        Assert.Contains("msgs#1 \"hi\"", _play.Show("Dan"));
        Assert.DoesNotContain("msgs#", _play.Show("Ben"));
    }
}

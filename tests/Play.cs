using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// plays a script through the example and reads what its show commands printed
public class Play
{
    /// <summary>
    /// each Play keeps the output of its last Run, so Show and Item always read that one run
    /// </summary>
    public readonly string root = Boards.Root();
    public string output;

    // Ann hosts the board; each named player joins through Ann's invite and enters its name
    public static string Lobby(params string[] _players)
    {
        // Ann is always peer @0; the players become @1, @2 and on in the order given, which is the
        // order the @n commands use
        var _lines = new List<string> { "peer Ann" };
        _lines.AddRange(_players.Select(_p => "peer " + _p));
        _lines.Add("@0 click MainMenue.HostGame");
        for (int i = 1; i <= _players.Length; i++)
            _lines.AddRange(new[] { "@0 invite @" + i, "@" + i + " type LobbyHandler.nameInput " + _players[i - 1], "@" + i + " click LobbyHandler.SubmitName" });
        return string.Join("\n", _lines) + "\n";
    }

    /// <summary>
    /// five joker inputs set by the host before the game starts; with input #2 at 2 every player
    /// starts with "2x" of joker 2
    /// </summary>
    public const string Jokers = "@0 type LobbyHandler.jokerInputs#0 1\n@0 type LobbyHandler.jokerInputs#1 0\n@0 type LobbyHandler.jokerInputs#2 2\n@0 type LobbyHandler.jokerInputs#3 0\n@0 type LobbyHandler.jokerInputs#4 1\n";

    public Play Run(string _script, bool _clean = true)
    {
        output = Program.Run(_script, root);
        // any exception in the output fails the test, even when _clean is false
        Assert.DoesNotContain("Exception", output);
        // the leading "\n" lets a "! " on the very first line match too
        if (_clean) Assert.DoesNotContain("\n! ", "\n" + output);
        return this;
    }

    // the n-th show of a peer (from the end when n < 0)
    public string Show(string _peer, int _n = -1)
    {
        // the lookahead splits before each "==" line and keeps it; matching "== name\n" whole
        // keeps Ann from matching a longer name that starts with Ann
        var _shows = Regex.Split(output, "(?m)^(?===)").Where(_s => _s.StartsWith("== " + _peer + "\n")).ToList();
        // n = -1 is the last show, 0 the first; an index past either end throws
        return _shows[_n < 0 ? _shows.Count + _n : _n];
    }

    // the board's player item (team item) whose first name is given
    public static string Item(string _show, string _name)
    {
        // takes the last item with that first name; a name not in the show makes LastIndexOf -1
        // and Substring throws
        string _item = _show.Substring(_show.LastIndexOf("nameTexts#0 \"" + _name + "\""));
        // searching from 1 skips the item's own nameTexts#0, so the item ends where the next one
        // starts
        int _next = _item.IndexOf("nameTexts#0", 1);
        return _next < 0 ? _item : _item.Substring(0, _next);
    }

    /// <summary>
    /// lines are trimmed before the prefix match, so "background " with its space leaves out
    /// "backgrounds#0"
    /// </summary>
    public static string[] Lines(string _show, string _name) =>
        _show.Split('\n').Select(_l => _l.Trim()).Where(_l => _l.StartsWith(_name)).ToArray();
}

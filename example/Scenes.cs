// The game's scenes as the Unity editor would hold them, built in code for the current peer:
// 0 main menu, 1 the game (Mirror's online scene), 2 the board editor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Register puts three builders on SceneManager.scenes. Each builder makes its root objects and
/// then, through Wire and Make, fills every public or [SerializeField] field of the game's scripts
/// whose type is a Unity Object, an array of one, or a Color, creating child objects as needed.
/// </summary>
public static class Scenes
{
    // the component that the code takes from each prefab
    static readonly Dictionary<string, Type> prefabs = new()
    {
        ["boardItemPrefab"] = typeof(BoardItemScript),
        ["boardHeaderPrefab"] = typeof(HeaderButtonScript),
        ["boardQuestionPrefab"] = typeof(BoardButtonScript),
        ["lineupPrefab"] = typeof(TMP_Text),
        ["markerPrefab"] = typeof(Image),
        ["host_PlayerPrefab"] = typeof(PlayerItemScript),
        ["host_TeamPrefab"] = typeof(PlayerItemScript),
        ["client_PlayerPrefab"] = typeof(PlayerItemScript),
        ["client_TeamPrefab"] = typeof(PlayerItemScript),
        ["host_SoloPlayerPrefab"] = typeof(PlayerItemScript),
        ["client_SoloPlayerPrefab"] = typeof(PlayerItemScript),
        ["duelPrefab"] = typeof(DuelItemScript),
        ["playerPrefab"] = typeof(PlayerDuellItemScript),
        ["selectedPlayerPrefab"] = typeof(PlayerDuellItemScript),
        ["host_AnswerPrefab"] = typeof(DuelAntwortItemScript),
        ["client_AnswerPrefab"] = typeof(TMP_Text),
        ["lobbyItemPrefab"] = typeof(LobbyItemScript),
        ["lineUpPrefab"] = typeof(LineUpItemScript),
        ["duelAntwortPrefab"] = typeof(DuelAntwortItemScript),
    };

    // as many elements as the code indexes
    static readonly Dictionary<string, int> counts = new()
    {
        ["teamColors"] = 6, ["host_TeamPlayers"] = 6, ["client_TeamPlayers"] = 6, ["jokerInputs"] = 5,
        ["backgrounds"] = 2, ["nameTexts"] = 2, ["msgInputs"] = 2, ["msgs"] = 2,
        ["client_Joker"] = 5, ["client_JokerAnz"] = 5, ["host_JokerAnz"] = 5,
    };

    // objects of GameObject fields start hidden, those of component fields shown, but for these
    static readonly HashSet<string> flipped = new()
    {
        "nameInputPanel", "revealBtn", "msgInputs", "host_TimerSlider", "client_TimerSlider",
        "host_ImageContainer", "client_ImageContainer", "host_ImageBackground",
    };

    // a handler's field -> the object that holds it ("holder: fields"), a field of that handler or one of GameHandler's panels;
    // a handler's other host_ and client_ objects are in GameHandler's host_ and client_ panel of that handler; an image is on its container
    static readonly Dictionary<Type, Dictionary<string, string>> holders = new()
    {
        [typeof(LobbyHandler)] = Held("host_TeamPanel: host_TeamPlayers", "client_TeamPanel: client_TeamPlayers", "nameInputPanel: nameInput",
            "client_lobbyPanel: nameInputPanel boardNameText", "host_lobbyPanel: boardItemHolder gameSettings teamToggle jokerInputs"),
        [typeof(QuestionHandler)] = Held("host_AnswerObj: host_AnswerText", "client_AnswerObj: client_AnswerTxt",
            "host_TimerSlider: host_TimerText", "client_TimerSlider: client_TimerText", "client_questionPanel: buzzerImg guessInput",
            "allShowBtns: showQuestionTextBtn showAnswerTextBtn showQuestionImageBtn showAnswerImageBtn hideImageBtn showNextLineupBtn showCoordsBtn",
            "host_questionPanel: allShowBtns correctnessDeciderPanel showQuestionBtn endQuestionBtn closeQuestionBtn questionAudioBtn answerAudioBtn stopAudioBtn customQuestionAudioInput customAnswerAudioInput customTimerInput"),
        [typeof(DuelHandler)] = Held("host_duelPanel: settingsPanel playPanel customTimerInput", "settingsPanel: duelHolder playerHolder selectedPlayerHolder einsatzInput nameTxt",
            "playPanel: host_Question host_AnswerHolder host_PlayerLinksTxt host_PlayerRechtsTxt host_PlayerLinks host_PlayerRechts selectStarterBtnLinks selectStarterBtnRechts wrongAnswerDuelBtn closeDuelBtn",
            "host_TimerSlider: host_TimerText", "client_TimerSlider: client_TimerText"),
        [typeof(BoardHandler)] = Held("host_WinPanel: host_winnerText host_isWinnerText", "client_WinPanel: client_winnerText client_isWinnerText",
            "host_MultiImage: host_MultiText", "client_MultiImage: client_MultiText", "host_boardPanel: endBoardPanel"),
    };
    /// <summary>
    /// Turns each "holder: field field" group into field-to-holder entries; for example
    /// "settingsPanel: duelHolder playerHolder" gives duelHolder to settingsPanel and playerHolder
    /// to settingsPanel. A field named in two groups of one handler makes ToDictionary throw.
    /// </summary>
    static Dictionary<string, string> Held(params string[] _groups) =>
        _groups.Select(_g => _g.Split(": ")).SelectMany(_g => _g[1].Split(' ').Select(_f => (_field: _f, _holder: _g[0]))).ToDictionary(_p => _p._field, _p => _p._holder);
    /// <summary>
    /// Panel names used when a handler's field has no holders entry. In Make, a field such as
    /// host_AnswerObj of QuestionHandler goes under host_questionPanel: the text before its first
    /// underscore, then "_", then this name.
    /// </summary>
    static readonly Dictionary<Type, string> panels = new()
    {
        [typeof(LobbyHandler)] = "lobbyPanel", [typeof(PlayerHandler)] = "playerPanel", [typeof(BoardHandler)] = "boardPanel",
        [typeof(QuestionHandler)] = "questionPanel", [typeof(DuelHandler)] = "duelPanel",
    };
    /// <summary>
    /// For these fields Make makes no new object. It looks the named container up in the peer's
    /// scene and adds the component to it, so the container must already exist, or Named throws.
    /// </summary>
    static readonly Dictionary<string, string> sameObject = new()
    {
        ["host_Image"] = "host_ImageContainer", ["client_Image"] = "client_ImageContainer",
    };

    /// <summary>
    /// Make hands these out in order: since the last Build, the first Color value made gets
    /// palette[0], the second palette[1], and the sixteenth wraps back to palette[0].
    /// </summary>
    public static readonly Color[] palette =
    {
        new(0.9f, 0.1f, 0.1f), new(0.1f, 0.6f, 0.1f), new(0.1f, 0.3f, 0.9f), new(0.9f, 0.8f, 0.1f), new(0.6f, 0.2f, 0.8f),
        new(0.1f, 0.8f, 0.8f), new(0.3f, 0.3f, 0.3f), new(0.2f, 0.9f, 0.2f), new(1f, 0.5f, 0f), new(0.95f, 0.95f, 0.95f),
        new(1f, 0.4f, 0.7f), new(0.5f, 0.3f, 0.1f), new(0.5f, 0.5f, 0.5f), new(0f, 0f, 0.4f), new(0.6f, 0.9f, 0.4f),
    };
    static int nextColor;

    public static void Register()
    {
        // Only the first call adds builders; later calls return, so the list holds no duplicates
        // and scene indexes stay fixed.
        if (SceneManager.scenes.Count > 0) return;
        SceneManager.scenes.Add(() =>
        {
            // The network manager object is made only when no object in the current peer's scene
            // carries its tag; DontDestroyOnLoad keeps it when other scenes load.
            if (!Peer.Current.scene.Any(_g => _g.tag == "NetworkManager"))
            {
                var _manager = new GameObject("NetworkManager") { tag = "NetworkManager" };
                _manager.AddComponent<MyNetworkManager>();
                _manager.AddComponent<SteamLobby>();
                Object.DontDestroyOnLoad(_manager);
            }
            Build(("MainMenue", "Manager", typeof(MainMenue)));
        });
        SceneManager.scenes.Add(() => Build(
            ("ConnectHandler", null, typeof(ConnectHandler)), ("GameHandler", null, typeof(GameHandler)),
            ("LobbyHandler", null, typeof(LobbyHandler)), ("PlayerHandler", null, typeof(PlayerHandler)),
            ("BoardHandler", null, typeof(BoardHandler)), ("QuestionHandler", null, typeof(QuestionHandler)),
            ("DuelHandler", null, typeof(DuelHandler)), ("AudioHandler", null, typeof(AudioHandler))));
        SceneManager.scenes.Add(() => Build(("CreateScript", "Manager", typeof(CreateScript))));
    }

    /// <summary>
    /// All roots are created before any is wired, so Make can give a field the root whose component
    /// has exactly that type, in whatever order the roots are listed.
    /// </summary>
    static void Build(params (string name, string tag, Type type)[] _objects)
    {
        // Reset for each scene, so each build starts its colors at palette[0] whatever earlier
        // scenes used.
        nextColor = 0;
        var _scene = new List<Component>();
        foreach (var (_name, _tag, _type) in _objects)
            _scene.Add(new GameObject(_name) { tag = _tag ?? "Untagged" }.AddComponent(_type));
        foreach (Component _c in _scene) Wire(_c, _scene);
    }

    /// <summary>
    /// Only these field types get values; ints, strings, lists and other data keep what the class
    /// declares.
    /// </summary>
    static bool Wired(Type _type) => typeof(Object).IsAssignableFrom(_type) || _type == typeof(Color);

    static void Wire(Component _owner, List<Component> _scene)
    {
        // Walks from the owner's type up through its base types while they stay in the game's
        // assembly, so fields of base classes from other assemblies are never set. DeclaredOnly
        // keeps a level's fields from being seen again at a lower level.
        for (Type _t = _owner.GetType(); _t.Assembly == typeof(MainMenue).Assembly; _t = _t.BaseType)
        {
            Dictionary<string, string> _held = holders.GetValueOrDefault(_t);
            // Fields named as a holder in holders sort first (false sorts before true, and OrderBy
            // is stable), so a panel exists before the fields placed under it. The other fields
            // keep their reflection order.
            foreach (FieldInfo _f in _t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(_f => _held?.ContainsValue(_f.Name) != true))
            {
                if (!_f.IsPublic && _f.GetCustomAttribute<SerializeField>() == null) continue;
                if (_f.FieldType.IsArray && Wired(_f.FieldType.GetElementType()))
                {
                    // The length comes from counts, else 1. Elements are named field#index, so
                    // jokerInputs gets five objects, jokerInputs#0 to jokerInputs#4.
                    var _array = Array.CreateInstance(_f.FieldType.GetElementType(), counts.GetValueOrDefault(_f.Name, 1));
                    for (int k = 0; k < _array.Length; k++)
                        _array.SetValue(Make(_owner, _f.Name, _f.Name + "#" + k, _f.FieldType.GetElementType(), _scene), k);
                    _f.SetValue(_owner, _array);
                }
                else if (Wired(_f.FieldType)) _f.SetValue(_owner, Make(_owner, _f.Name, _f.Name, _f.FieldType, _scene));
            }
        }
    }

    static object Make(Component _owner, string _field, string _name, Type _type, List<Component> _scene)
    {
        if (_type == typeof(Color)) return palette[nextColor++ % palette.Length];
        // A one-second mono clip: 44100 samples at 44100 Hz, not streamed.
        if (_type == typeof(AudioClip)) return AudioClip.Create(_name, 44100, 1, 44100, false);
        // A field whose type exactly matches a root component gets that root.
        Component _existing = _scene.FirstOrDefault(_c => _c.GetType() == _type);
        if (_existing != null) return _existing;
        // A prefab field gets a new object named after the field, carrying the component listed in
        // prefabs, which is itself wired; a name not in prefabs leaves the object bare.
        if (_type == typeof(GameObject) && _field.Contains("Prefab"))
        {
            var _prefab = new GameObject(_field, null, true);
            if (prefabs.TryGetValue(_field, out Type _component)) Attach(_prefab, _component);
            return _prefab;
        }

        // The parent name comes from the handler's holders entry first. Failing that, a handler in
        // panels with an underscore in the field name gives the matching side panel; otherwise it
        // is null and the object goes under the owner. Example: DuelHandler's client_TimerText
        // goes under client_TimerSlider, and QuestionHandler's host_AnswerObj under
        // host_questionPanel.
        string _parent = holders.GetValueOrDefault(_owner.GetType())?.GetValueOrDefault(_field) ?? (panels.TryGetValue(_owner.GetType(), out string _panel) && _field.Contains('_') ? _field.Split('_')[0] + "_" + _panel : null);
        GameObject _go = sameObject.TryGetValue(_field, out string _carrier) ? Named(_carrier) : null;
        _go ??= new GameObject(_name, _parent != null ? Holder(_owner, _parent).transform : _owner.transform);
        if (_type == typeof(GameObject))
        {
            // A GameObject field's object is active only when the field is in flipped.
            _go.SetActive(flipped.Contains(_field));
            return _go;
        }
        if (flipped.Contains(_field)) _go.SetActive(false);
        if (_field.EndsWith("BoardHolder")) _go.AddComponent<GridLayoutGroup>();
        // Transform, RectTransform and any wider type such as Component get the object's own
        // transform instead of a new component.
        if (_type.IsAssignableFrom(typeof(RectTransform))) return _go.transform;
        Component _made = Attach(_go, _type);
        if (_field == "jokerInputs") ((TMP_InputField)_made).text = "0"; // the starting text set in the editor
        return _made;
    }

    // the holder is the object of the owner's field of that name, else the scene's object of that name
    static GameObject Holder(Component _owner, string _name) =>
        _owner.GetType().GetField(_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(_owner) switch
        {
            GameObject _g => _g,
            Component _c => _c.gameObject,
            _ => Named(_name),
        };

    /// <summary>
    /// Searches the objects that Descendants() yields for each root of the current peer's scene.
    /// First throws when none has the name, and when names repeat the first one found wins.
    /// </summary>
    static GameObject Named(string _name) => Peer.Current.scene.SelectMany(_g => _g.Descendants()).First(_g => _g.name == _name);

    static Component Attach(GameObject _go, Type _type)
    {
        Component _c = _go.AddComponent(_type);
        // Only the game's own scripts are wired here, with an empty scene list, so their fields
        // always get newly made objects.
        if (_type.Assembly == typeof(MainMenue).Assembly) Wire(_c, new List<Component>());
        return _c;
    }
}

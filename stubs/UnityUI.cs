// Stand-in for Unity's UI (UnityEngine.UI), TextMeshPro (TMPro), the Input System's mouse (UnityEngine.InputSystem)
// and SceneManager (UnityEngine.SceneManagement): plain state, nothing drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
    }

    public class RawImage : Component
    {
        public Texture texture;
        public RectTransform rectTransform => transform;
    }

    public class Slider : Component
    {
        /// <summary>
        /// Setting value neither clamps it to maxValue nor fires onValueChanged, as Unity's Slider
        /// does.
        /// </summary>
        public float value;
        public float maxValue = 1;
    }

    public class Toggle : Component
    {
        /// <summary>
        /// Setting isOn fires no onValueChanged event, unlike Unity's Toggle.
        /// </summary>
        public bool isOn;
        public bool interactable = true;
    }

    public class GridLayoutGroup : Component
    {
        public Vector2 cellSize;
        public Vector2 spacing;
    }
}

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TMP_InputField : Component
    {
        public string text = "";
        public bool interactable = true;
    }
}

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        public static Mouse current => Peer.Current.mouse;
        public readonly Vector2Control position = new();
    }

    public class Vector2Control
    {
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // the scenes in build order, each built in code for the current peer
        public static readonly List<Action> scenes = new();

        // the scene changes at the end of the frame
        public static void LoadScene(int _index) => Loop.loading.Add((Peer.Current, _index));

        internal static void Build(int _index)
        {
            foreach (GameObject _go in Peer.Current.scene.Where(_g => !_g.kept).ToList()) Loop.DestroyNow(_go);
            var _before = Peer.Current.scene.ToList();
            Loop.building = true;
            try { scenes[_index](); }
            finally { Loop.building = false; }
            foreach (GameObject _go in Peer.Current.scene.Except(_before).ToList())
                if (_go.activeSelf) Loop.Awaken(_go);
        }
    }
}

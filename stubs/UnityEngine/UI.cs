// Stand-in for Unity's UI (UnityEngine.UI), not Unity itself: the text, input field and canvas
// components with only the members that the game's scripts and the start call. Nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Canvas : Component
    {
    }

    public class Text : Component
    {
        public string text = "";
        public Color color;
        public int fontSize = 14;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    /// <summary>
    /// While active it takes the text typed each frame (Input.inputString, '\b' erasing).
    /// </summary>
    public class InputField : MonoBehaviour
    {
        public string text = "";
        bool active;

        public void ActivateInputField()
        {
            active = true;
        }

        void Update()
        {
            if (!active) return;
            foreach (char c in Input.inputString)
            {
                if (c != '\b')
                    text += c;
                else if (text.Length > 0)
                    text = text.Substring(0, text.Length - 1);
            }
        }
    }
}

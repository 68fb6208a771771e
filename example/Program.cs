// The start: does the engine's part for this game. It builds the scene and runs its frames, about
// 50 a second, each with the input of one line of standard input (or none); when the input ends it
// quits. A line holds key and mouse button names (KeyCode), "@X,Y" (the pointer), "scroll:V",
// "show" (prints the scene after the frame) and, last, "type:TEXT".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static Vector3 pointer = new Vector3(Screen.width / 2, Screen.height / 2, 0);

    static void Main()
    {
        var scene = new Scene();
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string read;
            while ((read = Console.ReadLine()) != null)
                lines.Add(read);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        while (!lines.IsCompleted)
        {
            string line;
            bool show = Apply(lines.TryTake(out line) ? line : "");
            Player.RunFrame();
            if (show)
                foreach (GameObject root in scene.roots)
                    Show(root.transform, 0);
            int wait = (int)(Player.frameCount * 20 - clock.ElapsedMilliseconds);
            if (wait > 0) Thread.Sleep(wait);
        }
        Player.Quit();
    }

    /// <summary>
    /// Sets the frame's input from the line; true when it asks for "show".
    /// </summary>
    static bool Apply(string line)
    {
        string typed = "";
        int typeAt = line.IndexOf("type:", StringComparison.Ordinal);
        if (typeAt >= 0)
        {
            typed = line.Substring(typeAt + 5);
            line = line.Substring(0, typeAt);
        }
        var held = new List<KeyCode>();
        float scroll = 0;
        bool show = false;
        foreach (string token in line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            KeyCode key;
            if (token == "show")
                show = true;
            else if (token.StartsWith("@"))
            {
                string[] xy = token.Substring(1).Split(',');
                pointer = new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0);
            }
            else if (token.StartsWith("scroll:"))
                scroll = float.Parse(token.Substring(7), CultureInfo.InvariantCulture);
            else if (Enum.TryParse(token, out key))
                held.Add(key);
            else
                Console.Error.WriteLine("Unknown input: " + token);
        }
        Input.SetFrame(held, pointer, scroll, typed);
        return show;
    }

    /// <summary>
    /// An active object by name and tag, indented under its parent: its position, its text, and
    /// for one with a Collider the screen point that clicks it.
    /// </summary>
    static void Show(Transform transform, int depth)
    {
        GameObject go = transform.gameObject;
        if (!go.activeInHierarchy) return;
        string line = new string(' ', 2 * depth) + go.name + " [" + go.tag + "] " + transform.position;
        var text = go.GetComponent<Text>();
        if (text != null) line += " text \"" + text.text + "\"";
        var field = go.GetComponent<InputField>();
        if (field != null) line += " input \"" + field.text + "\"";
        if (go.GetComponent<Collider>() != null)
        {
            Vector3 click = Camera.main.WorldToScreenPoint(transform.position);
            line += string.Format(" click @{0:F0},{1:F0}", click.x, click.y);
        }
        Console.WriteLine(line);
        foreach (Transform child in transform)
            Show(child, depth + 1);
    }
}

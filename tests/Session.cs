using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine, the scripts' statics and the working directory are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the program as a player runs it: the start's scene in a working directory of its own,
/// frames with the player's input, and the server's side of the protocol on a TcpListener.
/// </summary>
sealed class Session : IDisposable
{
    public readonly Scene scene;
    readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly string oldDirectory = Environment.CurrentDirectory;
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    NetworkStream stream;

    /// <summary>
    /// The assisting program is /bin/sh running the given script.
    /// </summary>
    public Session(string assistScript = "cat > /dev/null")
    {
        Directory.CreateDirectory(directory);
        Environment.CurrentDirectory = directory;
        listener.Start();
        File.WriteAllText("setting_server_address.txt", "localhost");
        File.WriteAllText("setting_server_port.txt", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
        File.WriteAllText("setting_execpath.txt", "/bin/sh");
        File.WriteAllText("setting_assistpath.txt", "assist.sh");
        File.WriteAllText("assist.sh", assistScript);
        Constants.gameState = GameState.PREINIT;
        CommandSetter.commandsReady = false;
        scene = new Scene();
    }

    public T Get<T>() where T : Component
    {
        return scene.roots.Select(root => root.GetComponent<T>()).First(c => c != null);
    }

    public void Frame(params KeyCode[] keys)
    {
        Frame(Input.mousePosition, keys);
    }

    public void Frame(Vector3 pointer, params KeyCode[] keys)
    {
        Input.SetFrame(keys, pointer, 0, "");
        Player.RunFrame();
        System.Threading.Thread.Sleep(1);
    }

    public void Type(string text)
    {
        Input.SetFrame(new KeyCode[0], Input.mousePosition, 0, text);
        Player.RunFrame();
        Frame();
    }

    /// <summary>
    /// Presses each key on a frame of its own, with a free frame after it.
    /// </summary>
    public void Press(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            Frame(key);
            Frame();
        }
    }

    public void Click(GameObject target, params KeyCode[] held)
    {
        Vector3 point = Camera.main.WorldToScreenPoint(target.transform.position);
        Frame(point, held.Concat(new[] { KeyCode.Mouse0 }).ToArray());
        Frame(point);
    }

    public void RunUntil(Func<bool> condition, [CallerLineNumber] int line = 0)
    {
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); !condition(); Frame())
            Assert.True(clock.ElapsedMilliseconds < 20000, "timed out waiting, line " + line);
    }

    NetworkStream Stream()
    {
        if (stream == null)
        {
            RunUntil(listener.Pending);
            stream = listener.AcceptTcpClient().GetStream();
        }
        return stream;
    }

    /// <summary>
    /// The client's next frame; frames run while it is awaited.
    /// </summary>
    public string Read()
    {
        RunUntil(() => Stream().DataAvailable);
        var header = new byte[4];
        for (int got = 0; got < 4; got += stream.Read(header, got, 4 - got)) { }
        var payload = new byte[int.Parse(Encoding.ASCII.GetString(header))];
        for (int got = 0; got < payload.Length; got += stream.Read(payload, got, payload.Length - got)) { }
        return Encoding.UTF8.GetString(payload);
    }

    public void Send(params string[] payloads)
    {
        foreach (string payload in payloads)
            SendRaw(Encoding.UTF8.GetByteCount(payload).ToString("D4") + payload);
    }

    /// <summary>
    /// The text's bytes as they are, with no header added: a frame can be sent in parts.
    /// </summary>
    public void SendRaw(string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        Stream().Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// The greeting, then the name "game", accepted.
    /// </summary>
    public void AcceptName()
    {
        Read();
        Send("welcome");
        Read();
        Read();
        Type("game");
        Frame(KeyCode.Return);
        Read();
        Send("00_nameok");
    }

    /// <summary>
    /// A 5x5 board, spawns (1,1) and (1,3) mirrored on (3,3) and (3,1).
    /// </summary>
    public const string Board = "01_5x5_MMMMMMPFPMMPWPMMPDPMMMMMM", Spawns = "01_2_1,1_1,3";

    public void AwaitPowerSelection()
    {
        Text upper = scene.units.GetComponent<PowerSelector>().upperPowerSelectionText;
        RunUntil(() => upper.text != "");
    }

    /// <summary>
    /// Through the board and the powers (units 2 and 3, the second king) to the first turn.
    /// </summary>
    public void StartGame()
    {
        AcceptName();
        Send("01_wait", Board, Spawns, "02_powers", "02_3_2,3,5");
        AwaitPowerSelection();
        Press(KeyCode.Space, KeyCode.Space);
        Read();
        Send("02_start");
        RunUntil(() => scene.units.transform.Cast<Transform>().Count() == 2);
    }

    public void Dispose()
    {
        Player.Quit();
        stream?.Dispose();
        listener.Stop();
        Environment.CurrentDirectory = oldDirectory;
        Directory.Delete(directory, true);
    }
}

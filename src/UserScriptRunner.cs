/*
 * Runs an external helper program on a background thread, starting it again whenever it exits or
 * fails to start, and turns each comma-separated line it prints into board overlays or unit
 * commands. Lines are parsed on the process's output-reading thread into the assistants
 * dictionary. Update redraws them on the main thread once a parsed line has set scheduleUiUpdate.
 * Locks on the dictionary and on the visibility queue guard the state those threads share.
 * UserScriptWriter sends text to the helper's standard input, and OnApplicationQuit stops the
 * restart loop before killing the helper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class UserScriptRunner : MonoBehaviour
{

    /// <summary>
    /// Current helper; replaced on each restart and used from other threads by UserScriptWriter and
    /// OnApplicationQuit.
    /// </summary>
    private Process userScriptProcess;
    private Thread userScriptThread;
    /// <summary>
    /// Set only by OnApplicationQuit and checked at the top of each restart pass.
    /// </summary>
    private bool userScriptThreadShouldEnd = false;

    /// <summary>
    /// With StringSplitOptions.None, empty fields between commas are kept, so each field stays at a
    /// fixed index.
    /// </summary>
    string[] commaSep = new string[] { "," };

    /// <summary>
    /// Overlays keyed by the id in a line's first field; filled on the reader thread and iterated
    /// in Update, so every access locks this dictionary.
    /// </summary>
    private Dictionary<int, AssistComponent> assistants = new Dictionary<int, AssistComponent>();
    private bool scheduleUiUpdate = false;

    private Constants constants;
    private BoardGenerator boardGenerator;

    private UnitController unitController;
    private CommandSetter commandSetter;

    public Canvas userCanvas;
    public GameObject userObjects;
    public Text textPrefab;
    public GameObject sqTextPrefab;
    public GameObject[] sqObjectPrefabs;
    public Transform unitParent;

    /// <summary>
    /// Squares (row, column) whose visibility must be recomputed after a square text left them,
    /// because drawing a square text forces its square visible.
    /// </summary>
    public List<KeyValuePair<int, int>> squaresToUpdateVisibility;

    // Use this for initialization
    void Start()
    {
        constants = Constants.GetInstance();
        boardGenerator = BoardGenerator.GetInstance();
        unitController = unitParent.GetComponent<UnitController>();
        commandSetter = unitParent.GetComponent<CommandSetter>();
        // These values are only logged here; the restart loop reads the settings again before each
        // start.
        var execPath = SettingsReader.ReadSetting("execpath");
        var conf = SettingsReader.ReadSetting("assistpath");
        UnityEngine.Debug.Log(execPath + " " + conf);
        squaresToUpdateVisibility = new List<KeyValuePair<int, int>>();

        ServerConnector.listeners.Add(this);
        // A background thread does not keep the application alive; it spends most of its time
        // blocked in WaitForExit.
        userScriptThread = new Thread(UserScriptStarter) { IsBackground = true };
        userScriptThread.Start();
    }

    private void UserScriptStarter()
    {
        // Each pass starts one helper and waits for it to exit, so the loop only ends after the
        // flag is set and that helper has ended.
        while (!userScriptThreadShouldEnd)
        {
            try
            {
                var execPath = SettingsReader.ReadSetting("execpath");
                var conf = SettingsReader.ReadSetting("assistpath");
                // The helper before has ended; its handles and streams are released.
                if (userScriptProcess != null) userScriptProcess.Dispose();
                userScriptProcess = new Process();
                // Output and input are redirected so lines arrive by event and UserScriptWriter
                // can reply; redirection requires UseShellExecute to be false. Relative paths
                // resolve against the current directory.
                userScriptProcess.StartInfo = new ProcessStartInfo
                {
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetFullPath("."),
                    FileName = Path.GetFullPath(execPath)
                };

                // The assist path is passed as the only argument, and only when that setting is
                // not empty.
                if (conf != "") userScriptProcess.StartInfo.Arguments = Path.GetFullPath(conf);

                // A line that UserScriptReader cannot read is logged and skipped, so reading goes on.
                userScriptProcess.OutputDataReceived += (sender, args) =>
                {
                    try
                    {
                        UserScriptReader(sender, args);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.Log("Assisting program line skipped. Error: " + e);
                    }
                };

                userScriptProcess.Start();
                // Starts asynchronous line reads; each line raises OutputDataReceived on another
                // thread, not this one.
                userScriptProcess.BeginOutputReadLine();
                userScriptProcess.WaitForExit();
            }
            catch (Exception e)
            {
                // A helper that cannot be started, for example because its file is missing, ends
                // up here; the two-second sleep keeps the loop from retrying without pause.
                UnityEngine.Debug.Log("Assisting program failed, restarting in two seconds. Error: " + e);
                Thread.Sleep(2000);
            }
        }
    }

    private void UserScriptReader(System.Object sender, DataReceivedEventArgs args)
    {
        // Data is null once the output stream closes as the helper exits.
        if (args.Data == null)
            return;
        var line = args.Data.Trim();
        // For "5,command,12,X" the tokens are "5", "command", "12" and "X": overlay id 5, type
        // command, unit id 12 and the command name X.
        var tokens = line.Split(commaSep, StringSplitOptions.None);
        UnityEngine.Debug.Log("received " + line);
        // A non-numeric id or a line without a comma throws here, and the handler wrapper logs the
        // line and skips it.
        var id = int.Parse(tokens[0]);
        var type = tokens[1];

        lock (assistants)
        {
            // An unknown type changes nothing but still sets the redraw flag below.
            switch (type)
            {
                case "Text":
                    UnityEngine.Debug.Log("creating text");
                    // Dictionary.Add throws on a duplicate id, so an id must be removed before it
                    // is used again; otherwise the line is skipped.
                    assistants.Add(id, new AssistText(id, tokens));
                    break;
                case "sqText":
                    UnityEngine.Debug.Log("creating sqtext");
                    assistants.Add(id, new AssistSqText(id, tokens));
                    break;
                case "sqObject":
                    UnityEngine.Debug.Log("creating sq Object");
                    assistants.Add(id, new AssistSqObject(id, tokens));
                    break;
                case "rmsqText":
                    // The cast throws if the id is missing or names another overlay kind, and then
                    // the square is neither queued nor removed.
                    var text = (AssistSqText)assistants[id];
                    lock (squaresToUpdateVisibility)
                        squaresToUpdateVisibility.Add(new KeyValuePair<int, int>(text.r, text.c));
                    assistants.Remove(id);
                    UnityEngine.Debug.Log("removing sq text" + id);
                    break;
                case "rm":
                case "rmText":
                case "rmsqObject":
                    // Remove on an unknown id does nothing. Through "rm", a square text is removed
                    // without its square being queued.
                    assistants.Remove(id);
                    UnityEngine.Debug.Log("removing " + id);
                    break;
                case "command":
                    UnityEngine.Debug.Log("command  came hame ha");
                    var unit = unitController.GetFriendlyUnitById(int.Parse(tokens[2]));
                    unit.SetNewCommandIfNotMoving(CommandTypeF.StringToCommandType(tokens[3]));
                    // The unit is added under a lock on the list itself.
                    lock (commandSetter.unitsScheduledToUpdateRing)
                        commandSetter.unitsScheduledToUpdateRing.Add(unit);
                    break;
                case "advance":
                    CommandSetter.commandsReady = true;
                    UnityEngine.Debug.Log("advancing");
                    break;
            }
        }
        UnityEngine.Debug.Log("I did not crash #party");
        scheduleUiUpdate = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Runs on the main thread, since Unity objects are created and destroyed only here.
        if (!scheduleUiUpdate)
            return;
        // Cleared before the redraw, so a line that arrives during it is drawn on the next frame.
        scheduleUiUpdate = false;
        // Queued squares stay queued until the board reports ready.
        if (boardGenerator.GetBoardReady())
        {
            lock (squaresToUpdateVisibility)
                lock (boardGenerator.visibleSquares)
                {
                    foreach (var square in squaresToUpdateVisibility){
                        // Each queued square becomes visible exactly when its board square is in
                        // visibleSquares.
                        boardGenerator.SetVisibilityOfSquare(square.Key, square.Value,
                            boardGenerator.visibleSquares.Contains(boardGenerator.GetBoardSquare(square.Key, square.Value)));
                    }                            
                    squaresToUpdateVisibility.Clear();
                }
        }
        
        // A pending redraw rebuilds everything: all previous overlay objects are destroyed, then
        // one object is created per assistant. Destroy takes effect at the end of the frame.
        foreach (Transform child in userCanvas.transform)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in userObjects.transform)
        {
            Destroy(child.gameObject);
        }
        // Columns run along X and rows along Z; with boardMinX 0 and a square width of 2, column 3
        // is placed at x = 6.
        var sq = constants.GetSquareSizes();
        lock (assistants)
            foreach (var entry in assistants)
            {
                var assistant = entry.Value;
                if (assistant is AssistText)
                {
                    var asText = (AssistText)assistant;
                    var newText = Instantiate(textPrefab, userCanvas.transform);
                    newText.text = asText.text;
                    // The color string is parsed on first draw and cached on the overlay for later
                    // redraws.
                    if (!asText.colorParsed)
                    {
                        ColorUtility.TryParseHtmlString(asText.colorString, out asText.color);
                        asText.colorParsed = true;
                    }
                    newText.color = asText.color;
                    newText.fontSize = asText.size;
                    newText.rectTransform.localPosition = new Vector3(asText.x, asText.y, 0);
                }
                if (assistant is AssistSqText)
                {
                    var asSqText = (AssistSqText)assistant;
                    var textInformationInstance = Instantiate(sqTextPrefab, userObjects.transform);
                    var text = textInformationInstance.GetComponentInChildren<Text>();
                    text.text = asSqText.text;
                    if (!asSqText.colorParsed)
                    {
                        ColorUtility.TryParseHtmlString(asSqText.colorString, out asSqText.color);
                        asSqText.colorParsed = true;
                    }
                    text.color = asSqText.color;
                    var tf = text.gameObject.GetComponent<RectTransform>();
                    // The size multiplies the prefab's own scale, so 2 doubles it.
                    tf.localScale = tf.localScale * asSqText.size;
                    if (boardGenerator.GetBoardReady())
                    {
                        // Forced visible on every redraw; rmsqText queues the square to undo this.
                        boardGenerator.SetVisibilityOfSquare(asSqText.r, asSqText.c, true);
                    }
                    textInformationInstance.transform.position = new Vector3(
                        constants.boardMinX + asSqText.c * sq.x,
                        0,
                        constants.boardMinZ + asSqText.r * sq.y);
                }
                if (assistant is AssistSqObject)
                {
                    var asSqObject = (AssistSqObject)assistant;
                    // A class id past the end of the prefab array draws nothing.
                    if (asSqObject.cid >= sqObjectPrefabs.Length)
                        continue;
                    var objectInformationInstance = Instantiate(
                        sqObjectPrefabs[asSqObject.cid],
                        userObjects.transform
                    );
                    objectInformationInstance.transform.position = new Vector3(
                        constants.boardMinX + asSqObject.c * sq.x,
                        0.6f,
                        constants.boardMinZ + asSqObject.r * sq.y);
                    objectInformationInstance.transform.localScale =
                        Vector3.one * asSqObject.size;
                }
                
            }
    }

    public void UserScriptWriter(string toWrite)
    {
        UnityEngine.Debug.Log("writing to user " + toWrite);
        try
        {
            // This throws if no helper has started or its input has closed; the message is then
            // only logged and lost.
            userScriptProcess.StandardInput.WriteLine(toWrite);
        }
        catch
        {
            UnityEngine.Debug.Log("Writing to assisting program failed.");
        }
    }

    void OnApplicationQuit()
    {
        // The flag is set before Kill, so the loop does not start a new helper once this one ends.
        userScriptThreadShouldEnd = true;
        // Kill throws when the helper has already exited or never started.
        try
        {
            // Kill throws if the helper has already exited or never started.
            userScriptProcess.Kill();
        }
        catch { }
        // Ends the thread even while it is blocked waiting for the helper.
        userScriptThread.Abort();
    }
}

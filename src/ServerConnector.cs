/*
 * Connects to a TCP server whose address and port come from settings files, then runs the whole
 * game protocol on a background thread. Every message is framed as four ASCII decimal digits
 * giving the byte length, followed by that many UTF-8 bytes. The protocol thread steps through a
 * handshake, game-name negotiation, board generation or receipt, power selection and a turn loop
 * that ends on an end message. For scene work it hands data to BoardGenerator, PowerSelector and
 * UnitController, sets their schedule flags and sleeps until their main-thread Update clears them.
 * This class's own Update applies status text and reads the game name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class ServerConnector : MonoBehaviour
{
    public Transform unitParent;
    public Text waitingStatusText;
    public InputField inputField;

    TcpClient socketConnection;
    Thread clientReceiveThread;
    private BoardGenerator boardGenerator;
    private PowerSelector powerSelector;
    private UnitController unitController;

    /// <summary>
    /// Each listener receives every decoded message in AdvRead, called on the protocol thread
    /// rather than the main thread.
    /// </summary>
    public static List<UserScriptRunner> listeners = new List<UserScriptRunner>();

    private readonly string[] underscoreSep = new string[] { "_" };
    /// <summary>
    /// True only when the server told this client to generate the board; false when it sent the
    /// wait message instead.
    /// </summary>
    public static bool clientIsGenerating = false;

    /// <summary>
    /// newStatusText is written by the protocol thread and shown by Update once
    /// scheduleStatusTextUpdate is set; the text must be assigned before the flag.
    /// </summary>
    private string newStatusText;
    /// <summary>
    /// Milliseconds slept between checks in every polling loop of the protocol thread.
    /// </summary>
    public int defaultSleepTime = 25;
    /// <summary>
    /// Set by AdvRead for the whole time it blocks; wasWaitingForServer lets Update clear the
    /// waiting text exactly once after a wait ends.
    /// </summary>
    private bool isWaitingForServer = false;
    private bool wasWaitingForServer = false;
    private bool scheduleStatusTextUpdate = false;
    /// <summary>
    /// Set on the main thread when Return is pressed and polled by the protocol thread; cleared
    /// again after a declined name so the player must confirm a new one.
    /// </summary>
    private bool gameNameConfirmed = false;
    private string gameName = "";
    private bool gameNameAccepted = false;

    void Start()
    {
        boardGenerator = BoardGenerator.GetInstance();
        powerSelector = unitParent.GetComponent<PowerSelector>();
        unitController = unitParent.GetComponent<UnitController>();
        ConnectToTcpServer();
    }

    void Update()
    {
        // Unity reports a destroyed object as null, so this Destroy stops repeating once the input
        // field is gone.
        if(gameNameAccepted && inputField != null)
        {
            Destroy(inputField.gameObject);
        }
        
        // The protocol thread sets INIT before gameNameAccepted, so the input field still exists
        // whenever this branch runs.
        if(Constants.gameState == GameState.PREINIT)
        {
            inputField.ActivateInputField();
            if (Input.GetKeyDown(KeyCode.Return))
            {
                gameName = inputField.text;
                gameNameConfirmed = true;
            }
        }

        // Every AdvRead sets the waiting flag, so the text can flash even for replies that arrive
        // quickly.
        if (isWaitingForServer)
        {
            waitingStatusText.text = "Waiting for the other side!";
            wasWaitingForServer = true;
        }
        if (!isWaitingForServer && wasWaitingForServer)
        {
            waitingStatusText.text = "";
            wasWaitingForServer = false;
        }

        // Runs after the waiting-text branches, so a scheduled status replaces the waiting text in
        // the same frame.
        if (scheduleStatusTextUpdate)
        {
            waitingStatusText.text = newStatusText;
            scheduleStatusTextUpdate = false;
        }
    }
    private void OnApplicationQuit()
    {
        try
        {
            // The empty catch also covers a failed connect, when socketConnection is still null.
            socketConnection.Close();
        }
        catch { }
    }

    /// <summary> 	
    /// Setup socket connection. 	
    /// </summary> 	
    private void ConnectToTcpServer()
    {
        try
        {
            // The TcpClient constructor connects synchronously, so Start blocks until the connect
            // succeeds or fails; a missing settings file or a non-numeric port also lands in the
            // catch.
            socketConnection = new TcpClient(SettingsReader.ReadSetting("server_address"), int.Parse(SettingsReader.ReadSetting("server_port")));
            // A background thread does not keep the process alive when the application exits.
            clientReceiveThread = new Thread(new ThreadStart(ServerDataExchange)) { IsBackground = true };
            clientReceiveThread.Start();  
        }
        catch (Exception e)
        {
            Debug.Log("On client connect exception " + e);
            waitingStatusText.text = "Could not connect to the server";
        }
    }

    /// <summary>
    /// A single Read may return fewer bytes than asked for, so this reads until the buffer is full.
    /// A closed stream returns zero; the exception ends the exchange in ServerDataExchange instead
    /// of spinning forever.
    /// </summary>
    private void ReadFully(NetworkStream ns, byte[] buffer)
    {
        int offset = 0;
        while (offset < buffer.Length)
        {
            int got = ns.Read(buffer, offset, buffer.Length - offset);
            if (got <= 0) throw new IOException("The server closed the connection.");
            offset += got;
        }
    }

    /// <summary>
    /// Reads one frame: a header "0012" gives 12, and then exactly 12 payload bytes are read.
    /// Math.Max turns a negative header such as "-005" into an empty payload.
    /// </summary>
    private string AdvRead(NetworkStream ns)
    {
        isWaitingForServer = true;
        Byte[] bytesToRead = new byte[4];
        ReadFully(ns, bytesToRead);
        int lengthToRead = Math.Max(0, int.Parse(Encoding.UTF8.GetString(bytesToRead)));
        bytesToRead = new byte[lengthToRead];
        ReadFully(ns, bytesToRead);
        isWaitingForServer = false;
        string result = Encoding.UTF8.GetString(bytesToRead);
        foreach(UserScriptRunner listener in listeners)
        {
            listener.UserScriptWriter(result);
        }
        return result;
    }

    /// <summary>
    /// Synchronized locks on the instance, so a header and its body are never interleaved with
    /// another write.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void AdvWrite(NetworkStream ns, String data)
    {
        // The header counts the encoded bytes, as AdvRead reads them. "D4" caps frames at 9999
        // bytes; longer data yields a five-digit header of which only four bytes are written.
        string len = Encoding.UTF8.GetByteCount(data).ToString("D4");
        Debug.Log("writing dis " + data);
        Byte[] bytesLen = Encoding.UTF8.GetBytes(len);
        ns.Write(bytesLen, 0, 4);
        Byte[] bytes = Encoding.UTF8.GetBytes(data);
        ns.Write(bytes, 0, bytes.Length);
    }

    private string DebugLogAdvRead(NetworkStream ns)
    {
        string str = AdvRead(ns);
        Debug.Log(str);
        return str;
    }

    /// <summary>
    /// Thread for management of network communication
    /// </summary>
    private void ServerDataExchange()
    {
        Debug.LogError("trying to connect now");
        try
        {
            // Disposing the stream at the end of the block ends the connection's use once the game
            // is over.
            using (NetworkStream ns = socketConnection.GetStream())
            {
                // Handshake: after the welcome message, the server's reply is only logged, then
                // two fixed messages follow.
                AdvWrite(ns, Constants.welcomeMessage);
                DebugLogAdvRead(ns);
                AdvWrite(ns, "kon");
                AdvWrite(ns, "pes");

                string[] bufSplit;
                // The reply is split on "_" and its second field must be "nameok"; for any other
                // reply the name is shown as declined and the loop waits for a new confirmation.
                while (true)
                {
                    while (!gameNameConfirmed) Thread.Sleep(defaultSleepTime);
                    AdvWrite(ns, Constants.namePrefix + gameName);
                    bufSplit = AdvRead(ns).Split(underscoreSep, StringSplitOptions.None);
                    if (bufSplit[1] == "nameok")
                    {
                        break;
                    }
                    newStatusText = "Game name " + gameName + " declined";
                    scheduleStatusTextUpdate = true;
                    gameNameConfirmed = false;
                }

                Constants.gameState = GameState.INIT;
                newStatusText = "";
                scheduleStatusTextUpdate = true;
                gameNameAccepted = true;

                //generation
                string line = AdvRead(ns);
                Debug.Log(line);
                // With generateString this client builds the board on the main thread, waits for
                // it and sends the board before the spawn squares. With waitString it receives
                // both in that order, since C# evaluates the two AdvRead arguments left to right.
                switch (line)
                {
                    case Constants.generateString:
                        clientIsGenerating = true;
                        boardGenerator.scheduleGenerate = true;
                        while (!boardGenerator.GetBoardReady())
                        {
                            Thread.Sleep(defaultSleepTime);
                        }
                        AdvWrite(ns, boardGenerator.SerializeBoard());
                        AdvWrite(ns, boardGenerator.SerializeSpawnSquares());
                        break;

                    case Constants.waitString:
                        clientIsGenerating = false;
                        boardGenerator.ParseBoardAndSpawnSquares(AdvRead(ns), AdvRead(ns));
                        boardGenerator.scheduleInstantiate = true;
                        break;

                    default:
                        throw new Exception("lol wrong generation string");
                }

                //instantiation
                DebugLogAdvRead(ns);
                Constants.gameState = GameState.POWERS;
                // CreateOwnUnits only builds unit data on this thread, and the scene objects
                // follow when Update sees scheduleInstantiateOwnUnits.
                powerSelector.StartPowerSelection(AdvRead(ns));
                while (!powerSelector.GetPowerSelectionComplete()) Thread.Sleep(defaultSleepTime);
                AdvWrite(ns, powerSelector.SerializeSelectedPowers());
                unitController.CreateOwnUnits(powerSelector.GetSelectedPowers(), powerSelector.GetKingId());
                unitController.scheduleInstantiateOwnUnits = true;

                //go go go
                DebugLogAdvRead(ns);
                Constants.gameState = GameState.TURN;
                // All squares are fogged on the main thread before the first turn's visibility
                // data is applied.
                boardGenerator.scheduleMakeAllSquaresFogged = true;
                while (boardGenerator.scheduleMakeAllSquaresFogged)
                    Thread.Sleep(defaultSleepTime);

                string[] commandSplit;
                string command;
                while (true)
                {
                    // Each turn reads, in a fixed order: a logged header, board reduction, visible
                    // squares, own units, enemy units, lasers and then a command message.
                    DebugLogAdvRead(ns);

                    // 01
                    boardGenerator.ParseBoardReduction(AdvRead(ns));
                    while (boardGenerator.scheduleBoardReduction)
                        Thread.Sleep(defaultSleepTime);

                    // The visibility update runs twice: first with the visible flag false on the
                    // previously parsed squares, then true after the new ones are parsed.
                    boardGenerator.scheduleUpdateVisibleSquaresVisible = false;
                    boardGenerator.scheduleUpdateVisibleSquares = true;
                    while (boardGenerator.scheduleUpdateVisibleSquares)
                        Thread.Sleep(defaultSleepTime);

                    //02 message size
                    boardGenerator.ParseVisibleSquares(AdvRead(ns));
                    boardGenerator.scheduleUpdateVisibleSquaresVisible = true;
                    boardGenerator.scheduleUpdateVisibleSquares = true;
                    while (boardGenerator.scheduleUpdateVisibleSquares)
                        Thread.Sleep(defaultSleepTime);

                    //03_own_size + size x "row,column+alive(1 or 0)+cooldown+direction"
                    unitController.ParseOwnUnitInformation(AdvRead(ns));
                    unitController.scheduleMoveObjectsOfOwnUnits = true;
                    while (unitController.scheduleMoveObjectsOfOwnUnits)
                        Thread.Sleep(defaultSleepTime);

                    // ParseEnemyUnitInformation replaces the enemy list, so the old objects must
                    // be destroyed while the list still holds them.
                    unitController.scheduleDestroyEnemyUnitObjects = true;
                    while (unitController.scheduleDestroyEnemyUnitObjects)
                        Thread.Sleep(defaultSleepTime);


                    unitController.ParseEnemyUnitInformation(AdvRead(ns));
                    unitController.scheduleCreateEnemyUnitObjects = true;
                    while (unitController.scheduleCreateEnemyUnitObjects)
                        Thread.Sleep(defaultSleepTime);

                    boardGenerator.ParseVisibleLasers(AdvRead(ns));
                    boardGenerator.scheduleUpdateVisibleLasers = true;
                    while (boardGenerator.scheduleUpdateVisibleLasers)
                        Thread.Sleep(defaultSleepTime);

                    command = DebugLogAdvRead(ns);

                    commandSplit = command.Split(underscoreSep, StringSplitOptions.None);
                    // The first underscore-separated field plus "_" is compared with endPrefix; on
                    // a match the second field selects the result message after the loop.
                    if (commandSplit[0] + "_" == Constants.endPrefix)
                    {
                        break;
                    }

                    while (!CommandSetter.commandsReady) Thread.Sleep(defaultSleepTime);

                    //05 
                    AdvWrite(ns, unitController.SerializeOwnUnitCommands());
                    // Resetting the flag makes the next turn wait for a fresh set of player
                    // commands.
                    CommandSetter.commandsReady = false;
                }

                Constants.gameState = GameState.ENDED;
                // Any value other than "won" or "lost" leaves the status text unchanged.
                switch (commandSplit[1])
                {
                    case "won":
                        newStatusText = "You have won!";
                        scheduleStatusTextUpdate = true;
                        break;
                    case "lost":
                        newStatusText = "You have lost!";
                        scheduleStatusTextUpdate = true;
                        break;
                }
            }     
        }
        catch (SocketException socketException)
        {
            Debug.Log("Socket exception: " + socketException);
        }
        catch (IOException ioException)
        {
            Debug.Log("Connection lost: " + ioException);
        }
    }
}

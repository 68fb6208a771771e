/*
 * Runs the game end to end inside a disposable Session, feeding it server lines, key presses,
 * typing and clicks through Send, Press, Type, Frame and Click, and reading the game's replies
 * with Read. The checks then look at the objects Scene builds, by clone name, tag, position and
 * text. Each test starts from a fresh Session. The Job11 test also starts an assisting shell
 * script and checks that its process is gone afterwards. Children and Fogged are the shared
 * lookups.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Looks at direct children only, as enumerating a Transform yields its children; they come
    /// back in child order, so index 0 is the first one placed.
    /// </summary>
    static GameObject[] Children(Transform parent, string name)
    {
        return parent.Cast<Transform>().Select(t => t.gameObject).Where(go => go.name == name).ToArray();
    }

    /// <summary>
    /// Fog is shown by a child tagged fogOfWar, the tag of the FogOfWar prefab in Scene, so finding
    /// any such object means the square is fogged.
    /// </summary>
    static bool Fogged(Square square)
    {
        return square.gameObject.FindChildrenByTag("fogOfWar").Count > 0;
    }

    // Jobs 1 and 2: connect and greet, then a declined name and an accepted one.
    [Fact]
    public void Job01_02_GreetsThenSendsTheGameNameUntilAccepted()
    {
        using (var session = new Session())
        {
            Text status = session.Get<ServerConnector>().waitingStatusText;
            Assert.Equal("ehlloo", session.Read());
            session.RunUntil(() => status.text == "Waiting for the other side!");
            // The greeting's header arrives in two parts.
            session.SendRaw("00");
            // The pause keeps the two writes apart, so the game gets the header split across
            // reads.
            System.Threading.Thread.Sleep(100);
            session.SendRaw("07welcome");
            Assert.Equal("kon", session.Read());
            Assert.Equal("pes", session.Read());

            session.Type("a");
            session.Frame(KeyCode.Return);
            Assert.Equal("00_a", session.Read());
            session.Send("00_taken");
            session.RunUntil(() => status.text == "Game name a declined");
            // Backspace removes the declined "a", so the field then holds "bé", and the reply
            // checks that a non-ASCII letter is sent intact.
            session.Press(KeyCode.Backspace);
            session.Type("bé");
            session.Frame(KeyCode.Return);
            Assert.Equal("00_bé", session.Read());
            session.Send("00_nameok");
            // The field's object is destroyed once the name is accepted, and a destroyed object
            // compares equal to null.
            session.RunUntil(() => session.Get<ServerConnector>().inputField == null);
        }
    }

    // Jobs 4 and 5: the board received is shown; powers are cycled and assigned, the last unit is
    // made king as none was chosen, and the units appear on their spawns.
    [Fact]
    public void Job04_05_ShowsTheReceivedBoardThenSendsTheChosenPowers()
    {
        using (var session = new Session())
        {
            session.AcceptName();
            session.Send("01_wait", Session.Board, Session.Spawns, "02_powers", "02_3_2,3,5");
            session.AwaitPowerSelection();
            var generator = session.Get<BoardGenerator>();
            // Only the non-plane, non-mountain squares are listed, in row order; each name shows
            // the square is a clone of its kind's prefab.
            Assert.Equal(new[] { "SpawnSquare(Clone)", "ForestSquare(Clone)", "SpawnSquare(Clone)", "WaterSquare(Clone)", "SpawnSquare(Clone)", "DesertSquare(Clone)", "SpawnSquare(Clone)" },
                generator.board.SelectMany(row => row).Where(s => s.type != SquareType.MOUNTAIN && s.type != SquareType.PLANE).Select(s => s.gameObject.name));
            Assert.Equal(25, generator.boardParent.Cast<Transform>().Count());
            Assert.NotNull(generator.spawnSquares[0].gameObject.transform.Find("SelectionRing(Clone)"));

            session.Press(KeyCode.RightArrow, KeyCode.Space);
            Assert.NotNull(generator.spawnSquares[1].gameObject.transform.Find("SelectionRing(Clone)"));
            session.Press(KeyCode.LeftArrow, KeyCode.Space);
            Assert.Equal("02_1_3,2", session.Read());

            session.Send("02_start");
            session.RunUntil(() => session.scene.units.transform.Cast<Transform>().Count() == 2);
            GameObject[] units = Children(session.scene.units.transform, "OwnUnit(Clone)");
            Assert.Equal(new[] { "3/3", "2/2" }, units.Select(u => u.GetComponentInChildren<Text>().text));
            Assert.Equal(generator.spawnSquares.Select(s => s.gameObject.transform.position), units.Select(u => u.transform.position));
            Assert.Equal(new[] { false, true }, units.Select(u => u.transform.Find("KingMark(Clone)") != null));
        }
    }

    // Jobs 6 to 9: a turn is shown, units are selected with the mouse and ordered, Space sends the
    // orders, and "04_won" ends the game.
    [Fact]
    public void Job06_to_09_ShowsATurnTakesOrdersAndEnds()
    {
        using (var session = new Session())
        {
            session.StartGame();
            var generator = session.Get<BoardGenerator>();
            Transform units = session.scene.units.transform;
            session.Send("03_turn_1", "03_b_1", "03_v_2_1,1_2,1", "03_o_2_2,1+1+1+N_1,3+1+3+D", "03_e_1_3,3", "03_l_1_2,2,H", "03_command");
            // RunUntil keeps running frames until the laser is present; the checks below assume
            // the rest of the turn is in place by then.
            session.RunUntil(() => GameObject.FindGameObjectsWithTag("laser").Length == 1);

            Assert.Equal(SquareType.DESERT, generator.board[2][1].type);
            Assert.Equal("DesertSquare(Clone)", generator.board[2][1].gameObject.name);
            Assert.Equal(new[] { false, false, true }, new[] { generator.board[1][1], generator.board[2][1], generator.board[2][2] }.Select(Fogged));
            GameObject[] own = Children(units, "OwnUnit(Clone)");
            GameObject enemy = Children(units, "EnemyUnit(Clone)")[0];
            Assert.Equal(generator.board[2][1].gameObject.transform.position, own[0].transform.position);
            Assert.Equal("1/2", own[0].GetComponentInChildren<Text>().text);
            Assert.NotNull(own[1].transform.Find("MovingZPlus(Clone)"));
            Assert.Equal(generator.board[3][3].gameObject.transform.position, enemy.transform.position);
            GameObject laser = GameObject.FindGameObjectsWithTag("laser")[0];
            // Name and x go in one array so a failure shows both; the laser shares its x with
            // square [2][2].
            Assert.Equal(new object[] { "HorizontalLaser(Clone)", generator.board[2][2].gameObject.transform.position.x }, new object[] { laser.name, laser.transform.position.x });
            // Job 13: unit models face the way the camera does, turned round.
            Assert.Equal(180, own[0].transform.Find("UnitModel").eulerAngles.y, 3);

            // An order with no friendly unit selected goes nowhere.
            session.Click(enemy);
            session.Frame(KeyCode.LeftShift, KeyCode.W);
            Assert.Empty(enemy.FindChildrenByTag("commandRing"));
            session.Click(own[0]);
            session.Click(own[1], KeyCode.LeftShift);
            Assert.Equal(new[] { own[0], own[1] }, session.Get<ObjectSelector>().GetSelection());
            // A second Shift-click on a selected unit takes it out of the selection again.
            session.Click(own[1], KeyCode.LeftShift);
            Assert.Equal(new[] { own[0] }, session.Get<ObjectSelector>().GetSelection());
            // Destroy takes effect only at the end of a frame, so one more Frame runs before the
            // rings are looked for.
            session.Frame();
            Assert.Null(own[1].transform.Find("SelectionRing(Clone)"));
            Assert.Null(enemy.transform.Find("SelectionRing(Clone)"));
            session.Frame(KeyCode.LeftShift, KeyCode.W);
            Assert.NotNull(own[0].transform.Find("MoveZPlusRing(Clone)"));
            session.Press(KeyCode.Space);
            Assert.Equal("03_OC_1_0,D", session.Read());

            session.Send("03_turn_2", "03_b_0", "03_v_1_1,1", "03_o_2_2,1+0+0+N_2,3+1+2+N", "03_e_1_3,2", "03_l_0", "04_won");
            session.RunUntil(() => session.Get<ServerConnector>().waitingStatusText.text == "You have won!");
            // After the last turn one unit lies dead, the enemy stands on [3][2], and no laser is
            // left.
            Assert.Single(Children(units, "DeadUnit(Clone)"));
            Assert.Equal(generator.board[3][2].gameObject.transform.position, Children(units, "EnemyUnit(Clone)").Single().transform.position);
            Assert.Empty(GameObject.FindGameObjectsWithTag("laser"));
        }
    }

    // Job 11: the assisting program gets every frame, is started again when it ends, draws what
    // its lines say, orders a unit and ends the turn, and is killed on quit.
    [Fact]
    public void Job11_RunsTheAssistingProgramAndFollowsItsLines()
    {
        // Each start appends its process id to started.txt and every line read to frames.txt;
        // exiting on 02_powers makes the game start it again, and the replies to 03_command and
        // 03_turn_2 draw, order and then remove.
        const string script = @"echo $$ >> started.txt
while IFS= read -r frame; do
    echo ""$frame"" >> frames.txt
    case ""$frame"" in
        02_powers) exit 0 ;;
        03_command)
            echo
            echo '1,Text,10,20,hello,#FF0000,12'
            echo '2,sqText,2,2,hi,#0F0,2'
            echo '3,sqObject,2,3,1,0.5'
            echo '4,sqObject,2,1,99,1'
            echo '0,command,0,SL'
            echo '0,advance' ;;
        03_turn_2) printf '1,rmText\n2,rmsqText\n3,rmsqObject\n4,rm\n' ;;
    esac
done";
        string started;
        using (var session = new Session(script))
        {
            session.StartGame();
            var generator = session.Get<BoardGenerator>();
            var runner = session.Get<UserScriptRunner>();
            session.Send("03_turn_1", "03_b_0", "03_v_1_1,1", "03_o_2_1,1+1+2+N_1,3+1+3+N", "03_e_0", "03_l_0", "03_command");
            Assert.Equal("03_OC_1_0,SL", session.Read());
            GameObject unit = session.scene.units.transform.Cast<Transform>().First().gameObject;
            session.RunUntil(() => unit.transform.Find("ShootXMinusRing(Clone)") != null);

            Text text = runner.userCanvas.transform.Cast<Transform>().Single().GetComponent<Text>();
            // #FF0000 has two digits per channel: FF is 255, so red is 255/255 = 1, and the
            // missing alpha stays 1.
            Assert.Equal(new object[] { "hello", new Color(1, 0, 0, 1), 12, new Vector3(10, 20, 0) }, new object[] { text.text, text.color, text.fontSize, text.rectTransform.localPosition });
            GameObject[] objects = runner.userObjects.transform.Cast<Transform>().Select(t => t.gameObject).ToArray();
            // Only two objects appear, although the script asks for three drawings under
            // userObjects, so one of its sqObject lines adds nothing.
            Assert.Equal(new[] { "AssistSqText(Clone)", "SqObject1(Clone)" }, objects.Select(o => o.name));
            Text sqText = objects[0].GetComponentInChildren<Text>();
            // #0F0 has one digit per channel, each multiplied by 17: F is 15, and 15 × 17 = 255
            // gives green 1, with alpha left at 1.
            Assert.Equal(new object[] { "hi", new Color(0, 1, 0, 1), 2f }, new object[] { sqText.text, sqText.color, sqText.transform.localScale.x });
            Assert.Equal(generator.board[2][2].gameObject.transform.position.x, objects[0].transform.position.x);
            // While the text is drawn on it, square [2][2] shows no fog; after the next turn's
            // removal lines, the fog comes back.
            Assert.False(Fogged(generator.board[2][2]));
            Assert.Equal(0.5f, objects[1].transform.localScale.x);

            session.Send("03_turn_2", "03_b_0", "03_v_1_1,1", "03_o_2_1,1+1+1+N_1,3+1+2+N", "03_e_0", "03_l_0", "04_won");
            session.RunUntil(() => runner.userObjects.transform.Cast<Transform>().Count() + runner.userCanvas.transform.Cast<Transform>().Count() == 0);
            session.RunUntil(() => Fogged(generator.board[2][2]));
            Assert.Contains("03_command", File.ReadAllLines("frames.txt"));
            // The second id belongs to the restarted script, the process still running when the
            // session closes.
            started = File.ReadAllLines("started.txt")[1];
        }
        // After the session is disposed, /proc/<id> is polled for up to 100 × 20 ms = 2 s; on
        // Linux that directory exists only while the process does.
        for (int wait = 0; wait < 100 && Directory.Exists("/proc/" + started); wait++)
            System.Threading.Thread.Sleep(20);
        Assert.False(Directory.Exists("/proc/" + started));
    }
}

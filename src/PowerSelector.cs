/*
 * Runs the step where a power is picked for each unit. StartPowerSelection reads the list of
 * available powers. Update then goes through the spawn squares in order, marks each one, and lets
 * the arrow keys choose a power and possibly make that unit the king. Each confirmed pick moves a
 * power from powers into selectedPowers, in spawn order. After the last spawn, the texts are
 * cleared, mouse selection is turned back on and the completion flag is set;
 * SerializeSelectedPowers then encodes the result. Update does nothing until selection has
 * started, the board is ready and the game state is POWERS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PowerSelector : MonoBehaviour
{
    public Text upperPowerSelectionText;
    public Text lowerPowerSelectionText;
        
    public Text bottomStatusText;

    ObjectSelector objectSelector;
    BoardGenerator boardGenerator;
    Constants constants;
    List<int> powers;
    List<int> selectedPowers;
    /// <summary>
    /// Index of the spawn chosen as king; -1 until one is chosen.
    /// </summary>
    int selectedKing = -1;

    /// <summary>
    /// -1 before StartPowerSelection. Values 0 to spawnCount-1 mean picking for that spawn,
    /// spawnCount finishes the step, and spawnCount+1 stops all later work.
    /// </summary>
    int selectionPhase = -1;
    int currentSelectedPower = 0;
    bool selectingKing = false;
    bool kingAlreadySelected = false;
    /// <summary>
    /// Redraws the texts and ring only after something changes, not on every frame.
    /// </summary>
    bool shouldUpdate = false;
    bool powerSelectionComplete = false;

    readonly string[] underscoreSep = { "_" };
    readonly string[] commaSep = { "," };

    // Start is called before the first frame update
    void Start()
    {
        objectSelector = ObjectSelector.GetInstance();
        constants = Constants.GetInstance();
        boardGenerator = BoardGenerator.GetInstance();

        ClearTexts();
    }

    void ClearTexts()
    {
        upperPowerSelectionText.text = "";
        lowerPowerSelectionText.text = "";
    }

    void UpdateTexts()
    {
        upperPowerSelectionText.text = "Selecting powers for the unit spawned on the marked square - " + (selectionPhase + 1) + " / " + constants.spawnCount;
        string[] powerstr = new string[powers.Count];

        for (int i = 0; i < powers.Count; i++)
        {
            if (currentSelectedPower == i)
            {
                // Example: powers [3,2,5] with the cursor on 1 give "--3-- >>2<< --5--". In king
                // mode the cursor entry is wrapped in ** instead.
                powerstr[i] = (selectingKing ? "**" : ">>") + powers[i] + (selectingKing ? "**" : "<<");
            } else
            {
                powerstr[i] = "--" + powers[i] + "--";
            }
        }
        lowerPowerSelectionText.text = String.Join(" ", powerstr);
    }

    void Update()
    {
        if (selectionPhase < 0 || selectionPhase > constants.spawnCount || !boardGenerator.GetBoardReady() || Constants.gameState != GameState.POWERS)
        {
            return;
        }
        if (selectionPhase == constants.spawnCount)
        {
            ClearTexts();
            objectSelector.ClearSelection();
            objectSelector.SetSelectionEnabled(true);
            // Going past spawnCount makes the guard above skip every later frame, so this
            // finishing block runs once.
            selectionPhase++;
            bottomStatusText.text = "";
            powerSelectionComplete = true;
        }
        else
        {
            // If no king has been chosen by the last unit, that unit becomes the king and the
            // up-arrow toggle is locked. Example: with spawnCount 3 and no king after phases 0 and
            // 1, phase 2 is the king.
            if (selectionPhase == constants.spawnCount - 1 && !kingAlreadySelected)
            {
                selectingKing = true;
                selectedKing = selectionPhase;
                kingAlreadySelected = true;
            }

            // StartPowerSelection sets this flag, so the first frame draws phase 0 and highlights
            // its spawn square.
            if (shouldUpdate)
            {
                shouldUpdate = false;
                if (selectionPhase == 0)
                {
                    Debug.Log("selecting on " + boardGenerator.spawnSquares[0].r + " " + boardGenerator.spawnSquares[0].c);
                    bottomStatusText.text = "Press the arrows to cycle between powers, up arrow to toggle a king selection and <Space> to continue to next unit.";
                }
                UpdateTexts();
                // SetSelection clears the previous spawn's ring before marking the current one.
                objectSelector.SetSelection(boardGenerator.spawnSquares[selectionPhase].gameObject);
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                // The cursor stops at either end of the list; it does not wrap around.
                if (currentSelectedPower > 0)
                {
                    currentSelectedPower--;
                    shouldUpdate = true;
                }
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                if (currentSelectedPower < powers.Count - 1)
                {
                    currentSelectedPower++;
                    shouldUpdate = true;
                }
            }
            // Toggling is possible only until a king has been taken, so at most one unit is marked
            // king.
            if (Input.GetKeyDown(KeyCode.UpArrow) && !kingAlreadySelected)
            {
                selectingKing = !selectingKing;
                shouldUpdate = true;
            }
            if (Input.GetKeyDown(KeyCode.Space))
            {
                selectedPowers.Add(powers[currentSelectedPower]);
                // Removing the picked power means it cannot be chosen again, and the cursor goes
                // back to the start of the shorter list.
                powers.RemoveAt(currentSelectedPower);
                currentSelectedPower = 0;
                if (selectingKing)
                {
                    selectedKing = selectionPhase;
                    kingAlreadySelected = true;
                    selectingKing = false;
                }
                selectionPhase++;
                shouldUpdate = true;
            }
        }
    }

    public bool GetPowerSelectionComplete()
    {
        return powerSelectionComplete;
    }

    public List<int> GetSelectedPowers()
    {
        return selectedPowers;
    }

    public int GetKingId()
    {
        return selectedKing;
    }

    /// <summary>
    /// Splits the message on "_". The second field is a count and the third is a comma list, and
    /// only the first count entries are used. Example: "01_6_3,2,3,4,5,6_s_p_s_p_p" gives powers
    /// [3,2,3,4,5,6]. Start must have run first, because this uses the object selector.
    /// </summary>
    public void StartPowerSelection(string rawPowers)
    {
        //01_6_3,2,3,4,5,6_s_p_s_p_p (example)
        objectSelector.SetSelectionEnabled(false);
        powers = new List<int>();
        var fields = rawPowers.Split(underscoreSep, StringSplitOptions.None);
        int cnt = int.Parse(fields[1]);
        var powernumbers = fields[2].Split(commaSep, StringSplitOptions.None);
        for (int i = 0; i < cnt; i++)
        {
            powers.Add(int.Parse(powernumbers[i]));
        }


        selectedPowers = new List<int>();
        selectionPhase = 0;
        shouldUpdate = true;
    }

    public string SerializeSelectedPowers()
    {
        //02_3_2,4,5 (example)
        return string.Format("{0}{1}_{2}", Constants.powerPrefix, selectedKing, string.Join(",", selectedPowers.Select(x => x.ToString()).ToArray()));
    }
}

/*
 * Builds a grid-placed text element from a split message: fields 2 to 6 fill r, c, text,
 * colorString and a float size. The color field starts unset with colorParsed false, and nothing
 * here converts colorString.
 */
using UnityEngine;

public class AssistSqText : AssistComponent
{
    public int r, c;
    public string text;
    public string colorString;
    public Color color;
    public bool colorParsed = false;
    public float size;

    public AssistSqText(int objectId, string[] splitMessage) : base(objectId)
    {
        r = int.Parse(splitMessage[2]);
        c = int.Parse(splitMessage[3]);
        text = splitMessage[4];
        colorString = splitMessage[5];
        size = float.Parse(splitMessage[6]);
    }

    public override string ToString()
    {
        return string.Format("SqText no.{0} on {1},{2} content: {3}", objectId, r, c, text);
    }
}

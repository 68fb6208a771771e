/*
 * Builds a text element placed by x and y rather than by grid cell: fields 2 to 6 fill x, y, text,
 * colorString and an integer size, while color stays unset with colorParsed false.
 */
using UnityEngine;

public class AssistText : AssistComponent
{
    public int x, y;
    public string text;
    public string colorString;
    public Color color;
    public bool colorParsed = false;
    public int size;

    public AssistText(int objectId, string[] splitMessage) : base(objectId)
    {
        x = int.Parse(splitMessage[2]);
        y = int.Parse(splitMessage[3]);
        text = splitMessage[4];
        colorString = splitMessage[5];
        size = int.Parse(splitMessage[6]);
    }

    public override string ToString()
    {
        return string.Format("Text no.{0} on {1},{2} content: {3}", objectId, x, y, text);
    }
}

/*
 * Builds a grid-placed assist object from a message already split into fields: fields 2 to 5 fill
 * r, c, cid and size, and ToString reports all of them except size.
 */
using UnityEngine;

public class AssistSqObject : AssistComponent
{
    public int r, c, cid;
    public float size;

    public AssistSqObject(int objectId, string[] splitMessage) : base(objectId)
    {
        r = int.Parse(splitMessage[2]);
        c = int.Parse(splitMessage[3]);
        cid = int.Parse(splitMessage[4]);
        size = float.Parse(splitMessage[5]);
    }

    public override string ToString()
    {
        return string.Format("SqObject no.{0} on {1},{2} type: {3}", objectId, r, c, cid);
    }
}

/*
 * Base for assist elements, holding only the numeric object id.
 */
using UnityEngine;

public class AssistComponent
{
    public int objectId;

    public AssistComponent(int objectId) => this.objectId = objectId;
}

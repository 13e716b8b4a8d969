/*
 * Holds three strings, a target id, a source id and content, each exposed as a read-write
 * property.
 */
using UnityEngine;

public class CloudData{


    public string TargetId
    {
        get {
            return targetId;
        }
        set {
            targetId = value;
        }
    }

    public string SourceId
    {
        get { return sourceId; }
        set { sourceId = value; }
    }

    public string Content
    {
        get { return content; }
        set { content = value; }
    }

    private string targetId;
    private string sourceId;
    private string content;
	
}

using System.Collections.Generic;

/// <summary>
/// Base for full-screen pages; constructor arguments are accepted but unused here.
/// </summary>
public class TDPage : FContainer
{
    public TDPage(Dictionary<string, object> args)
    {

    }

    /// <summary>
    /// Shared scroll timing across all pages, bounded between minScrollDT and maxScrollDT.
    /// </summary>
    public static float nextScrollTime = 0.0f;
    public static float maxScrollDT = 0.5f;
    public static float curScrollDT = maxScrollDT;
    public static float minScrollDT = 0.1f;

    public virtual void Start ()
    {
    }
	
    public virtual void Update ()
    {

    }
}

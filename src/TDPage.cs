/*
 * Base class for menu pages: an FContainer built from an args dictionary, with virtual Start and
 * Update hooks and helpers for a shared gradient frame. AddFrame must run before LayoutFrame,
 * which reads the sprites it creates.
 */
using System.Collections.Generic;

public class TDPage : FContainer
{
    public TDPage(Dictionary<string, object> args)
    {

    }

    public static float nextScrollTime = 0.0f;
    public static float maxScrollDT = 0.5f;
    /// <summary>
    /// Starts equal to maxScrollDT because static initializers run in textual order.
    /// </summary>
    public static float curScrollDT = maxScrollDT;
    public static float minScrollDT = 0.1f;

    private FSprite _frameBg;
    private FSprite[] _frameCorners;

    /// <summary>
    /// Adds the gradient background and the four corners of the menu pages.
    /// </summary>
    protected void AddFrame()
    {
        _frameBg = new FSprite("bg_gradient");
        AddChild(_frameBg);
        _frameCorners = new FSprite[] { new FSprite("corner_topleft"), new FSprite("corner_topright"), new FSprite("corner_bottomleft"), new FSprite("corner_bottomright") };
        foreach (FSprite corner in _frameCorners)
        {
            AddChild(corner);
        }
    }

    /// <summary>
    /// Stretches the background over the screen and puts each corner in its own.
    /// </summary>
    protected void LayoutFrame()
    {
        _frameBg.anchorX = 0;
        _frameBg.x = -Futile.screen.halfWidth;
        _frameBg.scaleY = Futile.screen.height / _frameBg.textureRect.height;
        _frameBg.scaleX = Futile.screen.width / _frameBg.textureRect.width;
        for (int i = 0; i < _frameCorners.Length; i++)
        {
            // Corner order is top-left, top-right, bottom-left, bottom-right: i % 2 gives right
            // and 1 - i / 2 gives top with integer division, so i = 2 gives right 0, top 0.
            // Position maps 0 to -half and 1 to +half.
            float right = i % 2, top = 1 - i / 2;
            _frameCorners[i].SetAnchor(right, top);
            _frameCorners[i].SetPosition((right * 2 - 1) * Futile.screen.halfWidth, (top * 2 - 1) * Futile.screen.halfHeight);
        }
    }

    public virtual void Start ()
    {
    }
	
    public virtual void Update ()
    {

    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A two button modal dialog.
/// </summary>
public class TDDialog : FContainer, FSingleTouchableInterface
{
    /// <summary>
    /// Event for when the selection was made.
    /// </summary>
    public event Action<TDDialog> SignalSelection;

    /// <summary>
    /// Event for when the display succeeded.
    /// </summary>
    public event Action<TDDialog> SignalDisplay;

    /// <summary>
    /// 0 is the first button, 1 the second and 2 the close button.
    /// </summary>
    public int buttonIdx; // Keep track of what enum button got pressed, set in button1Clicked and button2Clicked
    private string _msg;
    private string _fontName = "TDGameFont";
    private float _fontScale = 1.0f;
    protected FSprite _bg;
    public FLabel _msgLbl;
    public float bgHeight;
    /// <summary>
    /// Makes each click handler fire at most once, so a second press cannot signal twice or remove
    /// the queue's current dialog again.
    /// </summary>
    private bool _dismissed = false;
    public FSprite titleSprite;

    private TDButton _button1;
    private TDButton _button2;
    private TDButton _closeBtn;
    private List<TDButton> _buttons = new List<TDButton>();
    private int _btnIdx;
    /// <summary>
    /// Not read by any of the methods shown.
    /// </summary>
    public bool shouldPop = true;


    bool _acceptKeyMovement = true;
    bool _useDefaultClicks = true;

    /// <summary>
    /// Creates a chooser dialog with two buttons.
    /// </summary>
    /// <param name="msg">The text to display in the dialog.</param>
    /// <param name="buttons">The texts to display in the buttons. comma-separated values 'btn1,btn2,btn3'</param>
    public TDDialog(string msg, string buttons, bool hasClose=false)
        : base()
    {
        _bg = new FSprite("dialog_bg");
        bgHeight = _bg.height;
        AddChild(_bg);

        _msg = msg;
        _msgLbl = new FLabel(_fontName, string.Empty);
        _msgLbl.scale = _fontScale;
        AddChild(_msgLbl);
        // Wrapping measures against the background width, so the background must exist before this
        // call.
        wrapLbl();

        if (buttons != null)
        {
            string[] buttonNames = buttons.Split(',');
            _button1 = new TDButton("dialog_button");
            _button1.SignalRelease += button1Clicked;
            _button1.y = -_bg.textureRect.height / 2.0f + _button1.sprite.height;
            // Lifts the message by one button height to leave room for the button row.
            _msgLbl.y += _button1.sprite.height;
            FLabel btn1Lbl = new FLabel(_fontName, buttonNames[0]);
            btn1Lbl.scale = _fontScale;
            _button1.AddChild(btn1Lbl);
            _buttons.Add(_button1);

            // Two names give a second button; a third name is ignored and one name keeps button 1
            // centred.
            if (buttonNames.Length >= 2)
            {
                _button1.x = (-_bg.textureRect.width / 2.0f) + _button1.sprite.width / 1.6f;
                _button2 = new TDButton("dialog_button");
                _button2.SignalRelease += button2Clicked;
                _button2.y = -_bg.textureRect.height / 2.0f + _button2.sprite.height;
                FLabel btn2Lbl = new FLabel(_fontName, buttonNames[1]);
                btn2Lbl.scale = _fontScale;
                _button2.AddChild(btn2Lbl);

                _buttons.Add(_button2);
                _button2.x = (_bg.textureRect.width / 2.0f) - _button2.sprite.width / 1.6f;
            }
        }
        if (hasClose)
        {
            _closeBtn = new TDButton("closebutton");
            // Puts the close button in the top-right corner of the background.
            _closeBtn.x = -_closeBtn.sprite.width / 2.0f + _bg.width / 2.0f;
            _closeBtn.y = _bg.height / 2.0f - _closeBtn.sprite.height / 2.0f;
            _closeBtn.SignalRelease += closeButtonClicked;
            AddChild(_closeBtn);
        }

        //must add buttons last so they draw on top of the message txt (overlaps optimized layouts for game-over screen at least)
        if (_button2 != null)
        {
            AddChild(_button2);
        }
        if (_button1 != null)
        {
            AddChild(_button1);
        }

    }
    /// <summary>
    /// return the button with the input idx
    /// </summary>
    /// <param name="idx">the index number of the button</param>
    /// <returns>ref to the button</returns>
    public TDButton ButtonWithIndex(int idx)
    {
        // Out-of-range indexes return null instead of throwing.
        if (idx < 0 || idx >= _buttons.Count) { return null; }
        return _buttons[idx];
    }
    /// <summary>
    /// wrap the lbl based on its width;
    /// </summary>
    private void wrapLbl()
    {
        // A message with no spaces is never broken, even when it is wider than the box.
        var splitText = _msg.Split(' ');
        if (splitText.Length <= 1)
        { //no spaces
            _msgLbl.text = _msg;
            return;
        }
        FLabel tempLbl = new FLabel(_fontName, string.Empty);
 
        for (int i = 0; i < splitText.Length; i++)
        {
            string str = splitText[i];
            if (i == 0)
            {
                tempLbl.text = str;
            }
            else
            {
                string txtSav = tempLbl.text;
                tempLbl.text += " " + str;
                // The quads are rebuilt so textRect reflects the new text before it is measured.
                tempLbl.CreateTextQuads();
                // Keeps a 40 unit margin inside the background.
                if (tempLbl.textRect.width * _msgLbl.scale > _bg.textureRect.width - 40)
                {
                    // The whole text built so far is measured, so once a break is added, later
                    // lines still compare the full string's width.
                    tempLbl.text = txtSav + "\n" + str;
                }
            }
        }
        _msgLbl.text = tempLbl.text;

    }
    public void popping()
    {
        if (titleSprite != null)
        {  //titlesprite dialogs
            // Centres the title sprite on the background's top edge.
            titleSprite.y = _bg.textureRect.height / 2.0f;
            AddChild(titleSprite);
        }
    }
    public void popDone()
    {
        if (SignalDisplay != null)
        {
            SignalDisplay(this);
        }
    }
    private void Start()
    {

    }

    private void Update()
    {

    }

    /// <summary>
    /// The button1 was clicked, trigger the event.
    /// </summary>
    public virtual void button1Clicked(TDButton button)
    {
        if (!_dismissed)
        {
            _dismissed = true;
            buttonIdx = 0;
            if (SignalSelection != null)
            {
                SignalSelection(this);
            }
            TDDialogQueue.removeCurrentDialog();
        }
    }

    /// <summary>
    /// The button2 was clicked, trigger the event.
    /// </summary>
    public virtual void button2Clicked(TDButton button)
    {
        if (!_dismissed)
        {
            _dismissed = true;
            buttonIdx = 1;
            if (SignalSelection != null)
            {
                SignalSelection(this);
            }
            TDDialogQueue.removeCurrentDialog();
        }
    }
    /// <summary>
    /// close button clicked, trigger the event.
    /// </summary>
    public virtual void closeButtonClicked(TDButton btn)
    {
        if (!_dismissed)
        {
            _dismissed = true;
            buttonIdx = 2;
            if (SignalSelection != null)
            {
                SignalSelection(this);
            }
            TDDialogQueue.removeCurrentDialog();
        }
    }
    protected void HandleUpdate()
    {
        if (NBUtils.selectSelected(true))
        {
            if (_useDefaultClicks)
            {  //using default idx for a two btn dialog
                // Until the player moves left or right, confirm picks the second button.
                if (_buttons.Count > 1 && _button2 != null)
                {
                    button2Clicked(_button2);
                }
                else if (_button1 != null)
                {
                    button1Clicked(_button1);
                }
            }
            // If the default click above already fired, the dismissed flag makes this second call
            // do nothing.
            if (_btnIdx == 0 && _button1 != null)
            {
                button1Clicked(_button1);
            }
            else if (_btnIdx == 1 && _button2 != null)
            {
                button2Clicked(_button2);
            }
        }
        else if (NBUtils.backSelected(true))
        {
            // Back picks the first button only when there are two buttons.
            if (_useDefaultClicks && _buttons.Count > 1)
            { //using default idx for a two btn dialog
                button1Clicked(_button1);
            }
        }
        else if (_acceptKeyMovement && NBUtils.rightSelected(true))
        {
            // One step per stick push; movement is accepted again only after the axis returns to
            // centre.
            _acceptKeyMovement = false;
            _useDefaultClicks = false;
            if (_buttons.Count > 1)
            {
                // The chosen button is shown at full alpha and the other is dimmed to half.
                _button1.sprite.alpha = 0.5f;
                _button2.sprite.alpha = 1.0f;
                _btnIdx = 1;
            }
        }
        else if (_acceptKeyMovement && NBUtils.leftSelected(true))
        {
            _acceptKeyMovement = false;
            _useDefaultClicks = false;
            if (_buttons.Count > 1)
            {
                _button2.sprite.alpha = 0.5f;
                _button1.sprite.alpha = 1.0f;
                _btnIdx = 0;
            }
        }
        if (NBUtils.axisCenter())
        {
            _acceptKeyMovement = true;
        }
    }

    public override void HandleAddedToStage()
    {
        // Sets the shared input block while this dialog is on stage, and clears it when the dialog
        // is removed.
        NBUtils.inputBlocked = true;
        Futile.touchManager.AddSingleTouchTarget(this);
        Futile.instance.SignalUpdate += HandleUpdate;
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage()
    {
        NBUtils.inputBlocked = false;
        Futile.touchManager.RemoveSingleTouchTarget(this);
        Futile.instance.SignalUpdate -= HandleUpdate;
        base.HandleRemovedFromStage();
    }
    /// <summary>
    /// this is an override for blocking touchpresses to background here.
    /// </summary>
    public bool HandleSingleTouchBegan(FTouch touch)
    {
        // Claims every touch that begins, so touches do not reach what lies behind the dialog.
        return true;
    }

    public void HandleSingleTouchMoved(FTouch touch)
    {

    }

    public virtual void HandleSingleTouchEnded(FTouch touch)
    {

    }

    public void HandleSingleTouchCanceled(FTouch touch)
    {

    }

}

using System.Collections.Generic;

/// <summary>
/// Shows one dialog at a time, on a stage of its own above every page that does not follow the
/// camera; the next queued dialog shows when the current one is removed. It lasts across page
/// changes.
/// </summary>
public static class TDDialogQueue
{
	static List<TDDialog> _queue = new List<TDDialog>();
	static FStage _stage;

	public static void Init()
	{
		_queue.Clear();
		_stage = new FStage("DIALOGS");
		Futile.AddStage(_stage);
	}

	public static TDDialog currentDialog()
	{
		return _queue.Count > 0 ? _queue[0] : null;
	}

	public static void addDialog(TDDialog dialog)
	{
		_queue.Add(dialog);
		if (_queue.Count == 1)
		{
			Show(dialog);
		}
	}

	public static void removeDialog(TDDialog dialog)
	{
		if (dialog == currentDialog())
		{
			removeCurrentDialog();
		}
		else
		{
			_queue.Remove(dialog);
		}
	}

	public static void removeCurrentDialog()
	{
		TDDialog dialog = currentDialog();
		if (dialog == null) return;
		_queue.RemoveAt(0);
		Go.tweensWithTarget(dialog).ForEach(t => t.complete());
		dialog.RemoveFromContainer();
		if (_queue.Count > 0)
		{
			Show(_queue[0]);
		}
	}

	static void Show(TDDialog dialog)
	{
		// Pages shown later (the store) get their own stages; the dialogs stay on top of them.
		Futile.AddStage(_stage);
		dialog.popping();
		_stage.AddChild(dialog);
		if (dialog.shouldPop)
		{
			dialog.scale = 0.5f;
			TweenConfig pop = new TweenConfig().floatProp("scale", 1).setEaseType(EaseType.BackOut).onComplete(t => dialog.popDone());
			Go.to(dialog, 0.2f, pop);
		}
		else
		{
			dialog.popDone();
		}
	}
}

using UnityEngine;

/// <summary>
/// Replay recording through Everyplay. Recording runs only where the device supports it and the
/// player has not turned it off in the options ("replaydisabled"); the face cam also needs
/// "frontenabled".
/// </summary>
public static class NBReplayManager
{
	public static bool IsRecordingDeviceSupported()
	{
		return Everyplay.SharedInstance.IsRecordingSupported();
	}

	public static bool IsRecordingEnabled()
	{
		return IsRecordingDeviceSupported() && !PlayerPrefs.HasKey("replaydisabled");
	}

	public static bool IsFrontRecordingEnabled()
	{
		return IsRecordingEnabled() && PlayerPrefs.HasKey("frontenabled") && Everyplay.SharedInstance.FaceCamIsVideoRecordingSupported();
	}

	public static void StartRecording()
	{
		if (IsRecordingEnabled()) Everyplay.SharedInstance.StartRecording();
	}

	public static void StopRecording()
	{
		if (IsRecordingEnabled()) Everyplay.SharedInstance.StopRecording();
	}

	public static void PauseRecording()
	{
		if (IsRecordingEnabled()) Everyplay.SharedInstance.PauseRecording();
	}

	public static void ResumeRecording()
	{
		if (IsRecordingEnabled()) Everyplay.SharedInstance.ResumeRecording();
	}

	public static void ShowRecording()
	{
		Everyplay.SharedInstance.PlayLastRecording();
	}

	public static void HidePreview()
	{
	}

	public static void ShowVideos()
	{
		Everyplay.SharedInstance.Show();
	}

	/// <summary>Tells once that the face cam can be turned on in the options.</summary>
	public static void CheckFaceTip()
	{
		if (!PlayerPrefs.HasKey("facetipshown"))
		{
			PlayerPrefs.SetInt("facetipshown", 1);
			TDDialogQueue.addDialog(new TDDialog("Turn on Face Cam in the options to record yourself too!", "Continue"));
		}
	}
}

// Stand-in for the Everyplay replay plug-in. There is no recording device here: recording is not
// supported, and the calls only log.
using UnityEngine;

public class Everyplay
{
    public static readonly Everyplay SharedInstance = new Everyplay();

    public bool IsRecordingSupported() { return false; }
    public bool FaceCamIsVideoRecordingSupported() { return false; }
    public void StartRecording() { Debug.Log("Everyplay: no recording device"); }
    public void StopRecording() { }
    public void PauseRecording() { }
    public void ResumeRecording() { }
    public void PlayLastRecording() { }
    public void Show() { Debug.Log("Everyplay: no videos"); }
}

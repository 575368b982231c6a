using UnityEngine;
using System.IO;

/// <summary>
/// One shared instance. A post requested before init or login is held in the pending fields and
/// sent once login succeeds. Only one post is held at a time, so a later request replaces an
/// earlier one.
/// </summary>
public class NBShareManager {
	public static NBShareManager instance = new NBShareManager();
  
  public bool twitterAndroidInit;
  public bool pending;
  public string pendingMsg;
  public string pendingFile;

	public void initTwitterAndroid() {
		TwitterAndroidManager.twitterInitializedEvent -= instance.twitterAndroidInitComplete;
		TwitterAndroidManager.requestFailedEvent -= instance.twitterAndroidFail;
		TwitterAndroidManager.loginDidSucceedEvent -= instance.twitterAndroidLoginSuccess;
		TwitterAndroidManager.loginDidFailEvent -= instance.twitterAndroidFail;
		TwitterAndroidManager.twitterInitializedEvent += instance.twitterAndroidInitComplete;
		TwitterAndroidManager.requestFailedEvent += instance.twitterAndroidFail;
		TwitterAndroidManager.loginDidSucceedEvent += instance.twitterAndroidLoginSuccess;
		TwitterAndroidManager.loginDidFailEvent += instance.twitterAndroidFail;

		TwitterAndroid.init("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");
	}
  
  /// <summary>
  /// Failures are only logged. The pending post stays set, so the next successful login still sends
  /// it.
  /// </summary>
  public void twitterAndroidFail(string error) {
    TDGame.Log(error);
  }
  
  public void twitterAndroidInitComplete() {
    twitterAndroidInit = true;
    // Login is requested only if a post is waiting. This gives the order init, then login, then
    // post.
    if(instance.pending) {
      twitterAndroidLogin();
    }
  }
  
  public void twitterAndroidLogin() {
    TwitterAndroid.showLoginDialog();
  }
  
  public void twitterAndroidLoginSuccess(string msg) {
    if(instance.pending) {
      if(pendingFile != null) {
        // The file is read now, at login time. A screenshot taken in between replaces the image,
        // because every screenshot goes to the same path.
        TwitterAndroid.postUpdateWithImage(pendingMsg,File.ReadAllBytes(pendingFile));
      }
      else {
        TwitterAndroid.postUpdate(pendingMsg);
      }
      // Cleared so that a later login does not post the same message again.
      pending = false;
      pendingMsg = null;
      pendingFile = null;
		}
  }

	/// <summary>
	/// Handles three states: ready (post now), initialised but logged out (store the post, then log
	/// in), and not initialised (store the post, then init).
	/// </summary>
	public static void postTwitterAndroid( string msg, string filePath = null ) {
		if(instance.twitterAndroidInit) {
			if(TwitterAndroid.isLoggedIn()) {
				if(filePath != null) {
					TwitterAndroid.postUpdateWithImage(msg,File.ReadAllBytes(filePath));
				}
				else {
					TwitterAndroid.postUpdate(msg);
				}
			}
			else {
		    instance.pending = true;
		    instance.pendingMsg = msg;
		    instance.pendingFile = filePath;
				instance.twitterAndroidLogin();
			}
		}
    else {
      instance.pending = true;
      instance.pendingMsg = msg;
      instance.pendingFile = filePath;
      instance.initTwitterAndroid();
    }
	}
  
	public static bool shareAvailable() {
		return false;
	}

	public static void Share( string msg, bool isScreenshot = true ) {
		string filePath = null;
		string[] logArgs;
    if(isScreenshot) {
      filePath = saveScreenRect(new Rect(0, 0, Futile.screen.pixelWidth, Futile.screen.pixelHeight));
      logArgs = new string[] { msg, filePath };
    }
    else {
      logArgs = new string[] { msg };
    }
    
		postTwitterAndroid(msg,filePath);
		TDGame.Log(logArgs);
	}
  
  /// <summary>
  /// Saves the image of a rectangular region of the screen for upload to Twitter.
  /// </summary>
  public static string saveScreenRect(Rect screenRect) {

    // create a render target with the same size as the screen
    RenderTexture screenRenderTexture = new RenderTexture((int)Futile.screen.pixelWidth,(int)Futile.screen.pixelHeight,24);

    // tell the camera to draw to our render target
    Futile.instance.camera.targetTexture = screenRenderTexture;

    // create a new tempoarary texture the same size as the screen region to copy it into to it.  this one does not need to be of "render" texture format
    // futile cameras draw rgb so use the appropriate flag
    Texture2D screenShotTexture = new Texture2D((int)screenRect.width, (int)screenRect.height, TextureFormat.RGB24, false);

    // Render the Camera
    Futile.instance.camera.Render();

    // make our render target the active texture
    RenderTexture.active = screenRenderTexture;

    // copy the screen into the temporary texture
    screenShotTexture.ReadPixels(screenRect, 0, 0);

    // restore the camera to it's non-render to texture behavior
    Futile.instance.camera.targetTexture = null;

    // restore the unity frambuffer to the screen
    RenderTexture.active = null;

    // get the png data from the temporary texture
    byte[] imageBytes = screenShotTexture.EncodeToPNG();
    // write it to disk in temporaryCachePath.
    string saveImagePath = Application.temporaryCachePath+"/screen.png";
    // Fixed name: each call overwrites the previous screenshot.
    File.WriteAllBytes(saveImagePath, imageBytes);
    
    // release the screen shot texture and render target; the gc does not free them
    Object.Destroy(screenShotTexture);
    Object.Destroy(screenRenderTexture);
    return saveImagePath;
  }

	public static void HandleTwitterShare( TDButton button ) {
		TDDialog parentDialog = (TDDialog)button.data;
		TDDialogQueue.removeDialog( parentDialog );
	}
	
	public static void HandleFacebookShare( TDButton button ) {
		TDDialog parentDialog = (TDDialog)button.data;
		TDDialogQueue.removeDialog( parentDialog );
	}
}

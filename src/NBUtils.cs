using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Input and small helpers shared by every page. Menu input is read on the frame a key goes down;
/// while inputBlocked is set (a dialog or the store is showing) it is ignored unless the caller
/// passes true.
/// </summary>
public static class NBUtils
{
	public static bool inputBlocked = false;

	static bool KeyDown(bool readWhileBlocked, params KeyCode[] keys)
	{
		return (!inputBlocked || readWhileBlocked) && Array.Exists(keys, Input.GetKeyDown);
	}

	public static bool selectSelected(bool readWhileBlocked = false)
	{
		return KeyDown(readWhileBlocked, KeyCode.Return, KeyCode.KeypadEnter);
	}

	public static bool backSelected(bool readWhileBlocked = false)
	{
		return KeyDown(readWhileBlocked, KeyCode.Escape, KeyCode.Backspace);
	}

	public static bool leftSelected(bool readWhileBlocked = false)
	{
		return KeyDown(readWhileBlocked, KeyCode.LeftArrow);
	}

	public static bool rightSelected(bool readWhileBlocked = false)
	{
		return KeyDown(readWhileBlocked, KeyCode.RightArrow);
	}

	public static bool upSelected(bool readWhileBlocked = false)
	{
		return KeyDown(readWhileBlocked, KeyCode.UpArrow);
	}

	public static bool downSelected(bool readWhileBlocked = false)
	{
		return KeyDown(readWhileBlocked, KeyCode.DownArrow);
	}

	/// <summary>True when no direction is held, so the next push counts as a new step.</summary>
	public static bool axisCenter()
	{
		return !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow)
			&& Input.GetAxisRaw("Horizontal") == 0 && Input.GetAxisRaw("Vertical") == 0;
	}

	// MFi game controller stick.
	public static bool mfiUp() { return Input.GetAxisRaw("Vertical") > 0.5f; }
	public static bool mfiDown() { return Input.GetAxisRaw("Vertical") < -0.5f; }
	public static bool mfiLeft() { return Input.GetAxisRaw("Horizontal") < -0.5f; }
	public static bool mfiRight() { return Input.GetAxisRaw("Horizontal") > 0.5f; }

	/// <summary>One id made on first use and kept, made of hex digits so it is safe in a URL path.</summary>
	public static string playerID()
	{
		if (!PlayerPrefs.HasKey("playerid"))
		{
			PlayerPrefs.SetString("playerid", Guid.NewGuid().ToString("N"));
		}
		return PlayerPrefs.GetString("playerid");
	}

	public static string CalculateMD5Hash(string input)
	{
		byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input));
		StringBuilder sb = new StringBuilder();
		foreach (byte b in hash)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}

	/// <summary>Seconds since 1970 (UTC) as local time.</summary>
	public static DateTime ConvertFromUnixTimestamp(long timestamp)
	{
		return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp).ToLocalTime();
	}
}

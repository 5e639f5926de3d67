/*
 * Shows a native Android alert with one OK button by calling a static Java method, and exposes the
 * OK press as a C# event. Instance finds or creates a GameObject named "AndroidAlert" that carries
 * this component. ShowAlertOk passes the title, message, button text and the current Unity
 * activity to the Java side, and OnOkButtonPressed raises OkButtonPressed for subscribers.
 */
using System;

using UnityEngine;

public class AndroidAlertMain : MonoBehaviour {

	const string PackageClassName = "com.fenbemex.AlertManager";

	public event Action OkButtonPressed;

	public static AndroidAlertMain Instance 
	{
		get {
			// Looks the object up by name on every access; the first access creates it, and later
			// ones return the component already attached.
			if ( GameObject.Find("AndroidAlert") == null )
			{
				var go = new GameObject ( "AndroidAlert" );
				return go.AddComponent<AndroidAlertMain> ();
			}

			return GameObject.Find ( "AndroidAlert" ).GetComponent<AndroidAlertMain> ();
		}
	}

	public void ShowAlertOk(string title, string message, string buttonText)
	{
		var alert = new AndroidJavaClass(PackageClassName);

		alert.CallStatic("ShowAlertOk", title, message, buttonText,
			GetActivity());
	}

	private void OnOkButtonPressed()
	{
		var handler = OkButtonPressed;
		if (handler != null) handler();
	}

	private static AndroidJavaObject GetActivity()
	{
		// The Java dialog needs an Android context, so the running activity is read from
		// UnityPlayer's static currentActivity field.
		var UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		return UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");		
	}

}

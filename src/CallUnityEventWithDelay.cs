/*
 * Runs a serialized UnityEvent after a delay set in the Inspector, using a coroutine that waits
 * and then invokes the event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CallUnityEventWithDelay : MonoBehaviour
{
	[SerializeField] private UnityEvent clickEvents;
	[Tooltip("Delay in seconds")]
	[SerializeField] private float timeDelay;

	/// <summary>
	/// Each call starts its own coroutine, so two calls close together invoke the event twice, each
	/// one after the full delay.
	/// </summary>
	public void CallUnityEvent()
	{
		StartCoroutine(Delay());
	}

	private IEnumerator Delay()
	{
		yield return new WaitForSeconds(timeDelay);
		clickEvents.Invoke();
	}


}

/*
 * Deactivates its own GameObject a set number of seconds after each time it is enabled.
 */
using System.Collections;
using UnityEngine;

namespace DRARITEC
{
	public class DisableObject : MonoBehaviour
	{
		public float Delay;

		private void OnEnable()
		{
			// Each enable starts a new countdown. Deactivating the object stops the coroutine, so
			// re-enabling begins the wait again from the start.
			StartCoroutine(WaitAndDisable());
		}

		private IEnumerator WaitAndDisable()
		{
			yield return new WaitForSeconds(Delay);
			gameObject.SetActive(false);
		}
	}
}

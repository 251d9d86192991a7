/*
 * Deactivates its GameObject disableTime seconds after each time it is enabled.
 */
using UnityEngine;

public class DisableParticle : MonoBehaviour {
	public float disableTime = 1.0f;

	private void OnEnable() {
		Invoke("SetDisable", disableTime);
	}

	private void SetDisable() {
		gameObject.SetActive(false);
	}
}

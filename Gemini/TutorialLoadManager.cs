/*
 * A component whose Start and Update are empty, so adding it has no effect.
 */
using UnityEngine;

public class TutorialLoadManager : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}

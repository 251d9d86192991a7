/*
 * Component holding a log string and an EmotePlayer, found on its own GameObject when left
 * unassigned.
 */
using UnityEngine;

[AddComponentMenu("Emote Player/Emote API Logger")]
public class EmoteAPILogger : MonoBehaviour
{
	public EmotePlayer player;

	public string log = "";

	private void Start()
	{
		if (player == null)
		{
			player = GetComponent<EmotePlayer>();
		}
	}
}

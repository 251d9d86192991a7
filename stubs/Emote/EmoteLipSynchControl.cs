// Stand-in for the E-mote player library's EmoteLipSynchControl: moves a character's mouth with the
// sound of an audio source. Nothing is drawn; it keeps the source and whether lip sync runs.
using UnityEngine;

public class EmoteLipSynchControl : MonoBehaviour
{
	public AudioSource targetAudio;

	public bool IsPlayingLipSync { get; set; } = true;
}

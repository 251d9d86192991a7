// Stand-in for the E-mote player library's EmotePlayer: the component that draws a character from
// its E-mote data. Nothing is drawn. It keeps what is set on it, holds the data it is handed, and
// plays its timelines on the engine stand-in's frame loop. The data's own format is not read, so a
// timeline has no length: one that is set runs until the next frame (or until Pass), then stops.
using System.Collections.Generic;
using UnityEngine;

public class EmotePlayer : MonoBehaviour
{
	public enum TransformAlignment
	{
		CENTER,
		BOTTOM,
	}

	public TransformAlignment transformAlignment = TransformAlignment.CENTER;
	public bool mapToRenderTexture;
	public float renderTextureMargin;
	public int texWidth;
	public int texHeight;
	public Color mainColor = Color.white;
	public float grayscale;
	public float speed = 1f;
	/// <summary>
	/// The character's height as the data gives it; no data is read here, so it stays as set.
	/// </summary>
	public float charaHeight;

	string _mainTimelineLabel = "";
	string _diffTimelineLabel = "";
	readonly string[] _diffTimelineSlots = { "", "", "", "" };
	/// <summary>
	/// Labels of the timelines running, with the time each has left.
	/// </summary>
	readonly Dictionary<string, float> _playing = new Dictionary<string, float>();

	/// <summary>
	/// The name of the data loaded and the data itself (null when the bundle did not hold it).
	/// </summary>
	string _dataName;
	TextAsset _data;

	public string mainTimelineLabel { get => _mainTimelineLabel; set => _mainTimelineLabel = Play(_mainTimelineLabel, value); }
	public string diffTimelineLabel { get => _diffTimelineLabel; set => _diffTimelineLabel = Play(_diffTimelineLabel, value); }
	public string diffTimelineSlot1 { get => _diffTimelineSlots[0]; set => _diffTimelineSlots[0] = Play(_diffTimelineSlots[0], value); }
	public string diffTimelineSlot2 { get => _diffTimelineSlots[1]; set => _diffTimelineSlots[1] = Play(_diffTimelineSlots[1], value); }
	public string diffTimelineSlot3 { get => _diffTimelineSlots[2]; set => _diffTimelineSlots[2] = Play(_diffTimelineSlots[2], value); }
	public string diffTimelineSlot4 { get => _diffTimelineSlots[3]; set => _diffTimelineSlots[3] = Play(_diffTimelineSlots[3], value); }

	/// <summary>
	/// Loads the character's data from the bundle; the timelines set before are stopped.
	/// </summary>
	public void LoadData(string name, AssetBundle bundle)
	{
		_dataName = name;
		_data = bundle != null ? bundle.LoadAsset<TextAsset>(name) : null;
		_playing.Clear();
	}

	/// <summary>
	/// Lets the data go; the player shows nothing until data is loaded again.
	/// </summary>
	public void UnloadData()
	{
		_dataName = null;
		_data = null;
		_playing.Clear();
	}

	public bool IsTimelinePlaying(string label)
	{
		return !string.IsNullOrEmpty(label) && _playing.ContainsKey(label);
	}

	/// <summary>
	/// Ends the timelines running at once.
	/// </summary>
	public void Pass()
	{
		_playing.Clear();
	}

	/// <summary>
	/// World position of a marker (eye, mouth, bust...); without marker data it is the character's
	/// own position.
	/// </summary>
	public Vector3 GetCharaMarker(string name)
	{
		return transform.position;
	}

	string Play(string current, string label)
	{
		label = label ?? "";
		if (label != current)
		{
			if (!string.IsNullOrEmpty(current))
			{
				_playing.Remove(current);
			}
			if (label.Length > 0)
			{
				_playing[label] = 0f;
			}
		}
		return label;
	}

	void Update()
	{
		if (_playing.Count == 0)
		{
			return;
		}
		var step = Time.deltaTime * speed;
		foreach (var label in new List<string>(_playing.Keys))
		{
			var left = _playing[label] - step;
			if (left <= 0f)
			{
				_playing.Remove(label);
			}
			else
			{
				_playing[label] = left;
			}
		}
	}
}

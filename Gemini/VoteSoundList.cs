/*
 * Holds a grid of sound vote icons. Initialize applies the optional background, and AddIcon
 * creates each icon under the grid group and tracks it. SetMessageText shows an overlay with text,
 * and Clear destroys every tracked icon.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
  public class VoteSoundList : MonoBehaviour
  {
    [SerializeField] private VoteSoundIcon iconPrefab;

    [SerializeField] protected Sprite backgroundSprite;

    [SerializeField] protected Image backgroundImage;

    [SerializeField] private GameObject listAreaMask;

    [SerializeField] private Text listText;

    [SerializeField] private GameObject listTextArea;

    [SerializeField] private GridLayoutGroup group;

    private readonly List<VoteSoundIcon> iconList = new List<VoteSoundIcon>();

    public void Initialize()
    {
      new ListLayoutOption();
      if (backgroundSprite != null)
      {
        // With no sprite assigned, the background image keeps whatever sprite it already has.
        backgroundImage.sprite = backgroundSprite;
      }
    }

    public void SetMessageText(string text)
    {
      // The mask and the text area are switched on together. Nothing here switches them off again,
      // and Clear only removes icons.
      listAreaMask.SetActive(true);
      listText.text = text;
      listTextArea.SetActive(true);
    }

    public VoteSoundIcon AddIcon(SoundAlbumEntity.SoundAlbumTrackEntity sound, long voteQuantity,
      SoundAlbumAtlasSetting soundAlbumAtlasSetting, System.Action onViewing, SceneModel sceneModel)
    {
      // Parenting to the grid group's transform lets the GridLayoutGroup position the icon.
      // Tracking it in iconList lets Clear destroy it later.
      var voteSoundIcon = Instantiate(this.iconPrefab, this.group.transform);
      voteSoundIcon.Initialize(sound, voteQuantity, soundAlbumAtlasSetting, onViewing, sceneModel);
      iconList.Add(voteSoundIcon);
      return voteSoundIcon;
    }

    public void Clear()
    {
      foreach (var icon in iconList)
      {
        Destroy(icon.gameObject);
      }

      // The list is emptied after destroying, so a later Clear does not touch destroyed icons.
      iconList.Clear();
    }
  }
}

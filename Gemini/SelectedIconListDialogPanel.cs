/*
 * Base for icon-list dialog panels. It adds a layout RectTransform and an OnRefresh callback that
 * receives the chosen entity, always uses the dialog frame, and lets subclasses set the title.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
  public abstract class SelectedIconListDialogPanel<DialogBase, ShowParamType, ListType, DataEntity> : DialogPanelBase<DialogBase, ShowParamType>
    where DialogBase : DialogComponentBase<ShowParamType>
  {
    [SerializeField]
    protected RectTransform rectTransform;

    public Action<DataEntity> OnRefresh { get; set; }

    public override bool UseDialogFrame
    {
      get
      {
        return true;
      }
    }

    protected void SetTitle(string title)
    {
      Title = title;
    }
  }
}

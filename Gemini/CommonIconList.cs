/*
 * Registers icons built elsewhere under keys the caller gives, either normally or without scaling,
 * and takes its empty-list message from a settable property.
 */
using UnityEngine;

namespace Gemini
{
  public class CommonIconList : ListBase
  {
    public override string DefaultEmptyText => EmptyText;
    public string EmptyText { get; set; }
    public T AddIcon<T>(IconBase icon, string key) where T : IconBase
    {
      _listBody.Add(key, icon);
      return (T)icon;
    }

    public T AddIconToNotScaling<T>(T icon, string key) where T : IconBase
    {
      _listBody.AddToNotScaling(key, icon);
      return (T)icon;
    }
  }
}

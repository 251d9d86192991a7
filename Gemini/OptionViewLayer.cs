/*
 * Scene binder holding a serialized OptionMainPanel reference; its Bind override does nothing with
 * the scene model.
 */
#region

using GeServerAgent.Model;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Service;
using Gemini.Config;
using static Gemini.Util;
using UnityEngine;

#endregion

namespace Gemini
{
    public class OptionViewLayer : DefaultBinder
    {
        #region Fields and Properties

        [SerializeField] private OptionMainPanel mainPanel;

        #endregion

        public override void Bind(SceneModel model)
        {
        }
    }
}

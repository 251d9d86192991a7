/*
 * Base for panels shown inside a page dialog. The sealed OnDeploy links the panel to its parent
 * dialog, optionally deploys a shared DialogFrame with an empty, hidden title, and then runs the
 * subclass's OnPanelDeploy. OnUndeploy drops the frame and calls OnPanelUndeploy. Exceptions on
 * either path go to ExceptionHandler instead of propagating.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Gemini.Resource.Cache;

namespace Gemini
{
    public abstract class DialogPanelBase<ParentDialogType, ShowParameterType> : DeployableComponentBase
        where ParentDialogType : class, IPageDialogComponent<ShowParameterType>, IDeployerComponent
    {
        protected DialogFrame _dialogFrame;

        protected ParentDialogType _parentDialog;

        public string Title
        {
            get
            {
                // Without a frame, the title reads as an empty string and the setter below is
                // ignored.
                return this._dialogFrame?.Title ?? string.Empty;
            }
            set
            {
                if(null != this._dialogFrame)
                {
                    this._dialogFrame.Title = value;
                    // A null or empty title hides the title area, so setting a non-empty title
                    // both fills it and shows it.
                    this._dialogFrame.TitleVisibility = !string.IsNullOrEmpty( value );
                }
            }
        }

        public sealed override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            try
            {
                // If the deployer is not a ParentDialogType, the cast gives null, SetPanel throws,
                // and the catch below abandons the rest of the deploy.
                this._parentDialog = deployer as ParentDialogType;
                this._parentDialog.SetPanel(this);

                if (this.UseDialogFrame)
                {
                    this._dialogFrame = await DialogPrefabCache.Instance.DeployDialogFrame(this);

                    this.Title = string.Empty;
                }

                // Runs after the frame exists, so a subclass may set Title inside OnPanelDeploy.
                await this.OnPanelDeploy(deployer, layoutOption);
            }
            catch(Exception e)
            {
                ExceptionHandler.Instance.Handle(e);
            }
        }

        public sealed override void OnUndeploy()
        {
            try
            {

                // The frame is released before OnPanelUndeploy runs, so inside that method Title
                // reads as empty and ignores writes.
                this._dialogFrame = null;

                this.OnPanelUndeploy();
            }
            catch(Exception e)
            {
                ExceptionHandler.Instance.Handle(e);
            }
        }

        public abstract bool UseDialogFrame { get; }

        /// <summary>
        /// PanelごとのOnDeploy
        /// </summary>
        protected abstract Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption);

        /// <summary>
        /// PanelごとのOnUndeploy
        /// </summary>
        protected abstract void OnPanelUndeploy();
    }
}

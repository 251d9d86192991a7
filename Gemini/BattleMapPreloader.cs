/*
 * Page preloader for the battle map. It initializes the page model when it is still Pending, then
 * awaits each queued preload task in push order and empties the queue.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Utility;

namespace Gemini
{
    public class BattleMapPreloader:PagePreloaderBase<BattleMapModel>, ISceneModel
    {
        /// <summary>
        /// Static, so tasks pushed through any instance share one queue.
        /// </summary>
        private static List<Func<Task>> _preloaders = new List<Func<Task>>();
        
        public void Initialize(SceneModel model)
        {
        }

        public void Finalize(SceneModel model)
        {
        }

        public void Load(SceneModel model)
        {
        }

        public void PushPreloader(Func<Task> preloader)
        {
            _preloaders.Add(preloader);
        }

        protected override async Task PagePreload()
        {
            try
            {
                if (PageModel.State == BattleMapState.Pending)
                {
                    await PageModel.InitializeAsync();
                }

                foreach (var loader in _preloaders)
                {
                    await loader();
                }

                // The queue is emptied only after every loader succeeds. On an exception the catch
                // logs and rethrows, and every entry, including those already run, stays queued
                // for the next preload.
                _preloaders.Clear();
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
                throw;
            }
        }
    }
}

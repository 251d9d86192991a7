/*
 * Runs loading work such as instantiation and pool operations under a per-frame time budget. Each
 * DoAsync call first waits while this frame's accumulated time is at or over the budget, then runs
 * its action synchronously and adds the measured time; Update resets the total every frame, which
 * lets the waiting condition pass. The pool methods route through DoAsync, and pools are kept by
 * integer id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini
{
    [Prefab("ObjectLoader", true)]
    public class ObjectLoader : SingletonMonoBehaviour<ObjectLoader>
    {
        /// <summary>
        /// A quarter of a 60 fps frame, about 4.2 milliseconds.
        /// </summary>
        const float LoadingTime = 1f / 60f  * 0.25f;
        private float LoadingTimeOnCurrentFrame = 0;

        async Task Wait()
        {
            // The budget is checked only before an action runs, so one long action can overshoot
            // it, and later calls in that frame then wait for the next reset.
            if (LoadingTimeOnCurrentFrame < LoadingTime) return;
            await new WaitUntil(() => LoadingTimeOnCurrentFrame < LoadingTime);
        }
        
        public async Task DoAsync(Action action)
        {
            await Wait();
            var start = Time.realtimeSinceStartup;
            action();
            LoadingTimeOnCurrentFrame += Time.realtimeSinceStartup - start;
        }

        public async Task<T> DoAsync<T>(Func<T> func)
        {
            await Wait();
            var start = Time.realtimeSinceStartup;
            var result = func();
            LoadingTimeOnCurrentFrame += Time.realtimeSinceStartup - start;
            return result;
        }

        public async Task<GameObject> InstantiateAsync(GameObject original)
        {
            return await DoAsync(() => Instantiate(original));
        }

        public async Task<GameObject> InstantiateAsync(GameObject original, Transform parent)
        {
            return await DoAsync(() => Instantiate(original, parent));
        }


        public async Task<GameObject> InstantiateFromPoolAsync(int poolId)
        {
            // An unknown poolId yields null rather than an object.
            return await DoAsync(() => Pool(poolId)?.Instantiate());
        }

        public async Task<GameObject> InstantiateFromPoolAsync(int poolId, Transform parent)
        {
            return await DoAsync(() => Pool(poolId)?.Instantiate(parent));
        }


        public async Task ReleaseToPoolAsync(int poolId, GameObject obj)
        {
            await DoAsync(() => {
                Pool(poolId)?.Release(obj);
            });
        }


        /// <summary>
        /// Each copy is created and then released in turn, awaiting both, so stocking spreads over
        /// frames when the budget runs out; an unknown poolId does nothing.
        /// </summary>
        public async Task StockToPoolAsync(int poolId, int stockCount)
        { 
            var pool = Pool(poolId);
            if (pool == null) return;
            for ( var i=0; i<stockCount; ++i) {
                var obj = await InstantiateAsync(pool.Original);
                await ReleaseToPoolAsync(poolId, obj);
            }
        }

        public async Task StockToPoolAsync(int poolId, Transform parent, int stockCount)
        {
            var pool = Pool(poolId);
            if (pool == null) return;
            for (var i = 0; i < stockCount; ++i) {
                var obj = await InstantiateAsync(pool.Original, parent);
                await ReleaseToPoolAsync(poolId, obj);
            }
        }


        
        //----常駐----
        private Dictionary<int, ObjectPool> pools = new Dictionary<int, ObjectPool>();


        public ObjectPool MakePool(int poolId, GameObject original, int poolSize = 1024)
        {
            // Any existing pool with the same id is cleared and removed first, so this replaces
            // it.
            DestroyPool(poolId);
            return pools[poolId] = new ObjectPool(original, poolSize);
        }

        public ObjectPool Pool(int poolId)
        {
            ObjectPool pool = null;
            pools.TryGetValue(poolId, out pool);
            return pool;
        }

        public void DestroyPool(int poolId)
        {
            if( pools.TryGetValue(poolId, out var pool) ) {
                pool.Clear();
                pools.Remove(poolId);
            }
        }

        /// <summary>
        /// Resets the spent time once per frame.
        /// </summary>
        private void Update()
        {
            LoadingTimeOnCurrentFrame = 0f;
        }
    }
}

/*
 * Validates an `ActionEffectData` asset and reports the first problem by throwing an `Exception`
 * with a descriptive message. `Test` runs three passes in a fixed order: particle systems, then
 * meshes, then node references. The first failure stops the remaining checks. The resource checks
 * cover both the shared resource lists and nodes that point at a `GameObject` directly. The
 * reference check requires that each referenced node is an ancestor of the node that references
 * it.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Gemini
{
    public class ActionEffectDataTest
    {
        public ActionEffectData data;
        public ActionEffectDataTest(ActionEffectData data)
        {
            this.data = data;
        }

        public void Test()
        {
            Test_ParticleSystems();
            Test_Meshes();
            Test_TargetIds();
        }

        void Test_Meshes()
        {
            // The index comes from `Select` after the `Where` filter, so it counts only non-null
            // resources. With resources [null, A], A is reported as index 0.
            foreach (var it in data.MeshResources.Where(v => v.data != null).Select((v, i) => new { data = v.data, index = i }))
            {
                string messageHeader = string.Format("メッシュリソース{0}番「{1}」に不具合が見つかりました。\n", it.index, it.data.name);
                Test_Mesh(messageHeader, it.data);
            }
            // Only nodes with a negative `Mesh_ResourceIndex` and a non-null `gameObject` are
            // checked in this loop.
            foreach (var target in data.FindValues(ActionEffectData.ValueType.Mesh).Where(v => v.gameObject != null && v.Mesh_ResourceIndex < 0))
            {
                string messageHeader = string.Format("ノード{0}で指定している「{1}」に不具合が見つかりました。\n", target.ID, target.gameObject.name);
                Test_Mesh(messageHeader, target.gameObject);
            }
        }
        /// <summary>
        /// The root object must have a `MeshRenderer`. Every `MeshRenderer` found by
        /// `GetComponentsInChildren`, including the root's own, must then be on the Default layer,
        /// have a material with a shader, and use a shader from the allowed list. The material null
        /// check comes before any shader access, so that access cannot hit a null material.
        /// </summary>
        void Test_Mesh(string message, GameObject obj)
        {
            if (obj.GetComponent<MeshRenderer>() == null)
                throw new Exception(message + "メッシュレンダラーコンポーネントが存在しません。");
            string[] availableSharder = new[] { "Standard", "Mobile/Particles/Additive", "Mobile/Particles/Alpha Blended", "Particles/Additive", "Particles/Alpha Blended", "Particles/Alpha Blended Premultiply" };

            int defaultLayer = LayerMask.NameToLayer("Default");
            foreach (var renderer in obj.GetComponentsInChildren<MeshRenderer>())
            {
                if (renderer.gameObject.layer != defaultLayer)
                    throw new Exception(message + "「" + renderer.name + "」にデフォルト以外のレイヤーが設定されています。");
                if (renderer.sharedMaterial == null)
                    throw new Exception(message + "「" + renderer.name + "」にマテリアルが設定されていません。");
                if (renderer.sharedMaterial.shader == null)
                    throw new Exception(message + "「" + renderer.name + "」のマテリアルにシェーダーが設定されていません。");
                if(!availableSharder.Contains(renderer.sharedMaterial.shader.name))
                {
                    string shaders = "使用できないシェーダー「" + renderer.sharedMaterial.shader.name + "」が設定されています。\n\n使用可能なシェーダー一覧\n";
                    // `Aggregate` joins the names line by line, so ["A","B"] becomes " > A\n > B".
                    // The array is never empty, so `Aggregate` has a seed element.
                    shaders += " > " + availableSharder.Aggregate((a, b) => a + "\n > " + b);
                    throw new Exception(message + "「" + renderer.name + "」に" + shaders);
                }
            }

        }

        void Test_ParticleSystems()
        {
            foreach (var it in data.ParticleSystemResources.Where(v => v.data != null).Select((v, i) => new { data = v.data, index = i }))
            {
                string messageHeader = string.Format("パーティクルシステムリソース{0}番「{1}」に不具合が見つかりました。\n", it.index, it.data.name);
                Test_ParticleSystem(messageHeader, it.data);
            }
            foreach (var target in data.FindValues(ActionEffectData.ValueType.ParticleSystem).Where(v => v.gameObject != null && v.ParticleSystem_ResourceIndex < 0))
            {
                string messageHeader = string.Format("ノード{0}で指定している「{1}」に不具合が見つかりました。\n", target.ID, target.gameObject.name);
                Test_ParticleSystem(messageHeader, target.gameObject);
            }
        }
        /// <summary>
        /// Same structure as `Test_Mesh`, with extra module checks. When collision is enabled,
        /// `minKillSpeed` must be 0 and `lifetimeLoss` must be a constant 0. An enabled texture
        /// sheet animation must use `Grid` mode.
        /// </summary>
        void Test_ParticleSystem(string message, GameObject obj)
        {
            if (obj.GetComponent<ParticleSystem>() == null)
                throw new Exception(message + "パーティクルシステムコンポーネントが存在しません。");

            int defaultLayer = LayerMask.NameToLayer("Default");
            foreach (var particle in obj.GetComponentsInChildren<ParticleSystem>())
            {
                if (particle.gameObject.layer != defaultLayer)
                    throw new Exception(message + "「" + particle.name + "」にデフォルト以外のレイヤーが設定されています。");
                if (particle.collision.enabled)
                {
                    if (particle.collision.minKillSpeed != 0 || particle.collision.lifetimeLoss.mode != ParticleSystemCurveMode.Constant || particle.collision.lifetimeLoss.constant != 0)
                        throw new Exception(message + "「" + particle.name + "」のCollisionモジュールが正しく設定されていません。\n「Lifetime Loss」と「Min Kill Speed」は０にする必要があります。");
                }
                if(particle.textureSheetAnimation.enabled)
                {
                    if(particle.textureSheetAnimation.mode != ParticleSystemAnimationMode.Grid)
                        throw new Exception(message + "「" + particle.name + "」のTextureSheetAnimationモジュールが正しく設定されていません。\n「Mode」にはGridを使用して下さい。");
                }
            }

            // This list is the mesh list without `Standard`. Renderers that have no material are
            // skipped here rather than rejected.
            string[] availableSharder = new[] { "Mobile/Particles/Additive", "Mobile/Particles/Alpha Blended", "Particles/Additive", "Particles/Alpha Blended", "Particles/Alpha Blended Premultiply" };
            foreach (var renderer in obj.GetComponentsInChildren<ParticleSystemRenderer>().Where(r => r.sharedMaterial != null))
            {
                if (!availableSharder.Contains(renderer.sharedMaterial.shader.name))
                {
                    string shaders = "使用できないシェーダー「" + renderer.sharedMaterial.shader.name + "」が設定されています。\n\n使用可能なシェーダー一覧\n";
                    shaders += " > " + availableSharder.Aggregate((a, b) => a + "\n > " + b);
                    throw new Exception(message + "「" + renderer.name + "」に" + shaders);
                }
            }
        }

        /// <summary>
        /// Pairs each node type with the field that holds the ID of the node it refers to. A value
        /// of 0 is filtered out before checking.
        /// </summary>
        void Test_TargetIds()
        {
            Test_TargetIds(ActionEffectData.ValueType.Move, v => v.Move_TargetID);
            Test_TargetIds(ActionEffectData.ValueType.Rotate, v => v.Rotate_TargetID);
            Test_TargetIds(ActionEffectData.ValueType.Scale, v => v.Scale_TargetID);
            Test_TargetIds(ActionEffectData.ValueType.Jump, v => v.Jump_TargetID);
            Test_TargetIds(ActionEffectData.ValueType.Quake, v => v.Quake_TargetID);
            Test_TargetIds(ActionEffectData.ValueType.Color, v => v.Color_TargetID);
            Test_TargetIds(ActionEffectData.ValueType.SpineAnimation, v => v.SpineAnimation_TargetID);
            Test_TargetIds(ActionEffectData.ValueType.SpineAnimationStop, v => v.SpineAnimationStop_TargetID);
            Test_TargetIds(ActionEffectData.ValueType.ParticleSystem, v => v.ParticleSystem_LocationNodeID);
            Test_TargetIds(ActionEffectData.ValueType.ParticleSystemStop, v => v.ParticleSystemStop_ID);
            Test_TargetIds(ActionEffectData.ValueType.Sprite, v => v.Sprite_LocationNodeID);
            Test_TargetIds(ActionEffectData.ValueType.SpineSkeleton, v => v.SpineSkeleton_LocationNodeID);
            Test_TargetIds(ActionEffectData.ValueType.Mesh, v => v.Mesh_LocationNodeID);
            Test_TargetIds(ActionEffectData.ValueType.Flip, v => v.Flip_TargetID);
            Test_TargetIds(ActionEffectData.ValueType.QuadMeshLoop, v => v.QuadMeshLoop_TargetID);
        }

        void Test_TargetIds(ActionEffectData.ValueType type, Func<ActionEffectData.Value, int> GetId)
        {
            foreach (var v in data.FindValues(type).Where(v => GetId(v) != 0))
                Test_TargetId(v, GetId(v));
        }

        void Test_TargetId(ActionEffectData.Value value, int targetId)
        {
            // IDs from -4 to 0 pass without any lookup, so only positive IDs and IDs below -4 must
            // resolve to a node.
            if (-4 <= targetId && targetId <= 0)
                return;
            var target = data.FindNode(targetId);
            if (target == null)
                throw new Exception(string.Format("ノード(ID{0})で参照しているノード(ID{1})が存在しません。", value.ID, targetId));

            // Walks up from the referencing node through its parents, and passes as soon as a
            // parent's index equals the target's index. In a chain C→B→A where C refers to A, B is
            // checked first, then B's parent matches A. Each step resolves the parent index to its
            // value, then that value's ID to a node. Reaching the root without a match throws, as
            // do a self-reference and a reference to a descendant.
            var self = data.FindNode(value.ID);
            while (self.HasParent)
            {
                if (self.Parent == target.Index)
                    return;
                self = data.FindNode(data.tree.GetValue(self.Parent).ID);
            }
            throw new Exception(string.Format("ノード(ID{0})から参照しているノード(ID{1})が先に実行されない恐れがあります。\n実行順を明確にするために、参照するノードから辿れる位置にノードを設定してください。", value.ID, targetId));
        }
    }

}

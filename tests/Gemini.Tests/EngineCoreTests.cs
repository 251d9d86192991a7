using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using General;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

namespace Gemini.Tests
{
    // Tests that drive the engine stand-in's frame loop share its static state: one collection, run in turn.
    [Collection("EngineLoop")]
    public class EngineCoreTests
    {
        [Fact]
        public void AnimationControllerRunsItsStepsOverFrames()
        {
            var go = new GameObject("anim");
            var controller = go.AddComponent<UIAnimationController>();
            var seen = new List<float>();
            bool completed = false;
            controller.PlayAnimation(() => completed = true, new[]
            {
                new AnimationData { LimitTime = 0.05f, Clip = v => seen.Add(v) },
                new AnimationData { LimitTime = 0.05f, Clip = v => seen.Add(-v) },
            });

            for (int i = 0; i < 10 && !completed; i++) EngineLoop.RunFrame(1f / 60f);

            Assert.True(completed);
            Assert.Contains(1f, seen);
            Assert.Equal(-1f, seen[seen.Count - 1]);
            Object.Destroy(go);
            EngineLoop.RunFrame();
        }

        [Fact]
        public void InvokeFromOnEnableDeactivatesAfterItsDelay()
        {
            var go = new GameObject("fx");
            go.SetActive(false);
            go.AddComponent<DisableParticle>().disableTime = 0.1f;
            go.SetActive(true);

            EngineLoop.RunFrame(0.05f);
            Assert.True(go.activeSelf);
            EngineLoop.RunFrame(0.06f);
            Assert.False(go.activeSelf);
            Object.DestroyImmediate(go);
        }

        class Probe : MonoBehaviour
        {
            public readonly List<string> Calls = new List<string>();
            public Probe Other;
            public GameObject Child;
            void Awake() => Calls.Add("Awake");
            void OnEnable() => Calls.Add("OnEnable");
            void Start() => Calls.Add("Start");
            void Update() => Calls.Add("Update");
            void OnDisable() => Calls.Add("OnDisable");
            void OnDestroy() => Calls.Add("OnDestroy");

            public IEnumerator Steps()
            {
                Calls.Add("co:0");
                yield return Inner();
                Calls.Add("co:2");
                yield return new WaitForSeconds(0.1f);
                Calls.Add("co:3");
            }

            IEnumerator Inner()
            {
                yield return null;
                Calls.Add("co:1");
            }
        }

        [Fact]
        public void DestroyTakesEffectAtTheEndOfTheFrame()
        {
            var go = new GameObject("probe");
            var probe = go.AddComponent<Probe>();
            Assert.Equal(new[] { "Awake", "OnEnable" }, probe.Calls);

            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update" }, probe.Calls);

            Object.Destroy(go);
            Assert.True(go != null);
            EngineLoop.RunFrame();
            Assert.True(go == null);
            Assert.False(probe);
            Assert.Equal(new[] { "Update", "OnDisable", "OnDestroy" }, probe.Calls.GetRange(4, 3));
        }

        [Fact]
        public void CoroutinesResumeByYieldAndStopWhenInactive()
        {
            var go = new GameObject("co");
            var probe = go.AddComponent<Probe>();
            probe.StartCoroutine(probe.Steps());
            Assert.Contains("co:0", probe.Calls);

            EngineLoop.RunFrame(0.05f);
            Assert.Contains("co:2", probe.Calls);
            EngineLoop.RunFrame(0.05f);
            EngineLoop.RunFrame(0.05f);
            Assert.Contains("co:3", probe.Calls);

            probe.Calls.Clear();
            probe.StartCoroutine(probe.Steps());
            go.SetActive(false);
            EngineLoop.RunFrame(0.05f);
            Assert.DoesNotContain("co:1", probe.Calls);
            Assert.DoesNotContain("Update", probe.Calls);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void InstantiateCopiesChildrenAndPointsReferencesAtTheCopies()
        {
            var original = new GameObject("prefab");
            var probe = original.AddComponent<Probe>();
            var child = new GameObject("child");
            child.transform.SetParent(original.transform);
            child.transform.localPosition = new Vector3(1f, 2f, 3f);
            probe.Child = child;
            probe.Other = probe;

            var parent = new GameObject("parent").transform;
            var copy = Object.Instantiate(probe, parent);

            Assert.Equal("prefab(Clone)", copy.name);
            Assert.Same(parent, copy.transform.parent);
            Assert.Same(copy, copy.Other);
            Assert.NotSame(child, copy.Child);
            Assert.Same(copy.transform.Find("child").gameObject, copy.Child);
            Assert.Equal(new Vector3(1f, 2f, 3f), copy.Child.transform.localPosition);
            Assert.Equal(new[] { "Awake", "OnEnable" }, copy.Calls);
            Object.DestroyImmediate(original);
            Object.DestroyImmediate(parent.gameObject);
        }

        [Serializable]
        public class Inner
        {
            public int a;
        }

        public class Payload
        {
            public int x;
            [SerializeField] private string hidden = "h";
            [NonSerialized] public int skip = 5;
            public int Prop { get; set; } = 9;
            public Inner inner;
            public Dictionary<string, string> dict;
            public string Hidden => hidden;
        }

        [Fact]
        public void JsonUtilityKeepsUnitysFieldRules()
        {
            var p = new Payload { x = 3, inner = new Inner { a = 7 }, dict = new Dictionary<string, string> { { "k", "v" } } };
            Assert.Equal("{\"x\":3,\"hidden\":\"h\",\"inner\":{\"a\":7}}", JsonUtility.ToJson(p));

            var back = JsonUtility.FromJson<Payload>("{\"x\":4,\"hidden\":\"z\",\"skip\":1,\"Prop\":2,\"inner\":{\"a\":2}}");
            Assert.Equal(4, back.x);
            Assert.Equal("z", back.Hidden);
            Assert.Equal(5, back.skip);
            Assert.Equal(9, back.Prop);
            Assert.Equal(2, back.inner.a);
        }

        [Fact]
        public void WebRequestTellsHttpErrorsFromNetworkErrors()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(ar =>
            {
                var ctx = listener.EndGetContext(ar);
                ctx.Response.StatusCode = 404;
                var body = System.Text.Encoding.UTF8.GetBytes("no such page");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }, null);

            var missing = UnityWebRequest.Get("http://127.0.0.1:" + port + "/missing");
            RunUntilDone(missing.SendWebRequest());
            listener.Stop();
            var refused = UnityWebRequest.Get("http://127.0.0.1:" + port + "/again");
            RunUntilDone(refused.SendWebRequest());

            Assert.True(missing.isHttpError);
            Assert.False(missing.isNetworkError);
            Assert.Equal(404, missing.responseCode);
            Assert.Equal("no such page", missing.downloadHandler.text);
            Assert.True(refused.isNetworkError);
            Assert.False(refused.isHttpError);
        }

        static void RunUntilDone(AsyncOperation op)
        {
            for (int i = 0; i < 1000 && !op.isDone; i++)
            {
                EngineLoop.RunFrame();
                Thread.Sleep(5);
            }
        }
    }
}

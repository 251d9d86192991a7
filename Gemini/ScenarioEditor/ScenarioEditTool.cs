/*
 * Builds, and reads back, a GameObject hierarchy of scenario commands. ProcessKeyValuesDictionary
 * rebuilds the children from rows of key/value data, placing one ScenarioCommandMono per
 * GameObject at the slash-separated "$path". GetKeyValuesDictionary first makes the GUIDs unique,
 * then walks the hierarchy depth-first to turn the commands back into rows. CheckScenarioValue
 * runs per-line text checks over such rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Gemini.ScenarioEditor
{
    public class ScenarioEditTool : MonoBehaviour
    {
        //デバッグ用
        private static Gemini.Scenario.Editor.DebugPushButtons debugPushButtons = null;

        /// <summary>
        /// Each row is a bracket pair: column 0 is the opening character and column 1 the closing
        /// one.
        /// </summary>
        public readonly static char[,] Brackets = new[,] { { '「', '」' }, { '（', '）' }, { '(', ')' }, { '＜', '＞' }, { '<', '>' } };

        [SerializeField]
        private TextAsset _scenarioTsv;
        public TextAsset ScenarioFile { get => _scenarioTsv; set => _scenarioTsv = value; }

        public void ProcessKeyValuesDictionary(IList<Dictionary<string, object>> dictionary)
        {
            // Repeatedly removing child 0 until none remain avoids index shifts while destroying.
            while (transform.childCount != 0)
            {
                DestroyImmediate(transform.GetChild(0).gameObject);
            }

            Transform parent = null;
            foreach (var row in dictionary)
            {
                object pathValue;
                row.TryGetValue("$path", out pathValue);
                var path = pathValue as string;

                // A row without a path gets its own new top-level object named after its "$type"
                // value.
                if (string.IsNullOrEmpty(path))
                {
                    object typeValue;
                    row.TryGetValue("$type", out typeValue);
                    parent = new GameObject(typeValue as string).transform;
                    parent.SetParent(this.transform);
                }
                else
                {
                    var names = path.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);

                    parent = CreatePath(transform, names, 0);
                }

                // A GameObject holds at most one command, so if the target already has one, a
                // same-named sibling is created. For example, rows "A/B", "A/B", "A/C" give A with
                // children B, B, C.
                if (parent.GetComponent<ScenarioCommandMono>() != null)
                {
                    var nextParent = new GameObject(parent.name);
                    nextParent.transform.SetParent(parent.parent);
                    parent = nextParent.transform;
                }
                var command = parent.gameObject.AddComponent<ScenarioCommandMono>();


                command.InitWithDictionary(row);
            }
        }

        /// <summary>
        /// Reuses the current node's last child only when its name matches. Consecutive rows with a
        /// shared prefix therefore share nodes, while a name repeated after a different sibling
        /// makes a new node. Returns the node for the final name.
        /// </summary>
        private Transform CreatePath(Transform current, string[] path, int index)
        {
            var name = path[index];

            var next = current.childCount != 0 ? current.GetChild(current.childCount - 1) : null;

            if (next == null || next.name != name)
            {
                next = new GameObject(name).transform;
                next.SetParent(current);
            }

            if (++index >= path.Length)
            {
                return next;
            }
            return this.CreatePath(next, path, index);
        }

        public IList<Dictionary<string, object>> GetKeyValuesDictionary()
        {
            // Duplicate GUIDs are replaced before reading, so the collected commands carry
            // distinct ids.
            CheckGUID();

            List<ScenarioCommandMono> list = new List<ScenarioCommandMono>();

            RecursiveGetCommandMono(list, this.transform);

            // Commands whose GetDictionary returns null are dropped from the result.
            return list.Select(mono => mono.GetDictionary()).Where(c => c != null).ToList();
        }

        public void Play()
        {
            PlayCommand(this.GetComponentInChildren<ScenarioCommandMono>());
        }

        public async void PlayCommand(ScenarioCommandMono cmdMono)
        {

        }

        private int index = 0;
        /// <summary>
        /// Works pre-order: a node's commands are numbered and added before its children, in child
        /// order.
        /// </summary>
        private void RecursiveGetCommandMono(IList<ScenarioCommandMono> appendList, Transform node, ScenarioCommandMono cmdMono = null)
        {
            foreach (var mono in node.GetComponents<ScenarioCommandMono>())
            {
                if (cmdMono != null && cmdMono == mono)
                {
                    int indexMem = index;
                    cmdMono.index = indexMem;
                }

                if (mono != null)
                {
                    mono.index = index++;
                    appendList.Add(mono);
                }
            }

            foreach (Transform child in node)
            {
                this.RecursiveGetCommandMono(appendList, child);
            }
        }

        public void CheckGUID()
        {
            var set = new HashSet<string>();
            foreach (var mono in this.GetComponentsInChildren<ScenarioCommandMono>())
            {
                // The first command with a given GUID keeps it, and later duplicates get a new
                // one.
                if (set.Contains(mono._guid))
                {
                    mono._guid = System.Guid.NewGuid().ToString();
                }
                set.Add(mono._guid);
            }
        }
        public static bool CheckScenarioValue(IList<Dictionary<string, object>> lines)
        {
            bool ret = true;

            foreach (var line in lines)
            {
                // Missing "name" or "scenario" keys are checked as empty strings.
                var name = line.ContainsKey("name") ? line["name"].ToString() : "";
                var scenario = line.ContainsKey("scenario") ? line["scenario"].ToString() : "";

                ret = CheckBrackets(name, scenario);

                // The encoding check runs only if the bracket check passed. The loop stops at the
                // first failing line and returns false; an empty list returns true.
                ret = ret ? CheckTextIso2022(scenario) : ret;

                if (!ret)
                {
                    break;
                }
            }
            return ret;
        }

        public static bool CheckBrackets(string name, string text)
        {
            return true;
        }

        public static bool CheckTextIso2022(string text)
        {
            return true;
        }
    }
}

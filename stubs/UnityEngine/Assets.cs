// Engine stand-in (UnityEngine): asset bundles, sprites, textures, materials, and the Animator with its hand bones.
// The placeholder bundle is a text file: "sprite NAME", "material NAME", "clip NAME SECONDS", and
// "prefab NAME" followed by its child objects indented two spaces a level ("NAME [animator] [layer N] [at X Y Z]").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        public Texture texture { get; internal set; }
    }

    public class Material : Object { }

    public enum HumanBodyBones { LeftHand = 17, RightHand = 18 }

    public class Animator : Behaviour
    {
        /// <summary>Clip lengths of the controller, by clip name.</summary>
        public Dictionary<string, float> clipLengths = new Dictionary<string, float>();
        private float m_speed = 1f;

        /// <summary>Playback speed; 0 pauses the animation.</summary>
        public float speed
        {
            get => m_speed;
            set
            {
                // Only prints a line when the value changes; Unity's Animator changes how fast its
                // states play and prints nothing.
                if (value != m_speed)
                    Debug.Log($"animation {name} speed {value:0.##}");
                m_speed = value;
            }
        }

        public void Play(string stateName, int layer = 0) => CrossFadeInFixedTime(stateName, 0f, layer);

        /// <summary>
        /// Prints the state name and nothing more: no transition runs and no clip plays, while
        /// Unity blends into the named state over the given time.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = 0)
        {
            Debug.Log($"animation {name} layer {layer}: {stateName}");
        }

        /// <summary>The bone is the child transform named after it.</summary>
        public Transform GetBoneTransform(HumanBodyBones bone) =>
            transform.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == bone.ToString());
    }

    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        private readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>();
        private string m_text;

        /// <summary>Null when the data is not a bundle, or when a bundle with the same contents is loaded already.</summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            if (stream == null)
                return null;
            string text = new StreamReader(stream).ReadToEnd();
            if (s_loaded.Any(b => b.m_text == text))
            {
                Debug.LogError("The AssetBundle can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { m_text = text };
            if (!bundle.Parse(text))
                return null;
            s_loaded.Add(bundle);
            return bundle;
        }

        /// <summary>
        /// The argument is ignored and only the list of loaded bundles is cleared; in Unity, true
        /// also destroys every object loaded from those bundles.
        /// </summary>
        public static void UnloadAllAssetBundles(bool unloadAllObjects) => s_loaded.Clear();

        public T LoadAsset<T>(string assetName) where T : Object =>
            m_assets.TryGetValue(assetName, out Object asset) ? asset as T : null;

        /// <summary>
        /// Gives the bare names from the text file, where Unity gives the full lowercase asset
        /// paths stored in the bundle.
        /// </summary>
        public string[] GetAllAssetNames() => m_assets.Keys.ToArray();

        private static float Num(string number) => float.Parse(number, System.Globalization.CultureInfo.InvariantCulture);

        private bool Parse(string text)
        {
            var clips = new Dictionary<string, float>();
            var animators = new List<Animator>();
            var parents = new List<Transform>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Split('#')[0].TrimEnd();
                if (line.Trim().Length == 0)
                    continue;
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] words = line.Trim().Split(' ');
                if (depth > 0)
                {
                    if (parents.Count < depth)
                        return false;
                    var child = GameObject.CreatePrefab(words[0]);
                    child.transform.SetParent(parents[depth - 1], false);
                    for (int i = 1; i < words.Length; i++)
                    {
                        if (words[i] == "animator")
                            animators.Add(child.AddComponent<Animator>());
                        if (words[i] == "layer")
                            child.layer = int.Parse(words[++i]);
                        if (words[i] == "at")
                            child.transform.localPosition = new Vector3(Num(words[++i]), Num(words[++i]), Num(words[++i]));
                    }
                    parents.RemoveRange(depth, parents.Count - depth);
                    parents.Add(child.transform);
                    continue;
                }
                parents.Clear();
                switch (words[0])
                {
                    case "sprite":
                        m_assets[words[1]] = new Sprite { name = words[1], texture = new Texture2D { name = words[1] } };
                        break;
                    case "material":
                        m_assets[words[1]] = new Material { name = words[1] };
                        break;
                    case "clip":
                        clips[words[1]] = Num(words[2]);
                        break;
                    case "prefab":
                        var prefab = GameObject.CreatePrefab(words[1]);
                        m_assets[words[1]] = prefab;
                        parents.Add(prefab.transform);
                        break;
                    default: return false;
                }
            }
            foreach (Animator animator in animators)
                animator.clipLengths = new Dictionary<string, float>(clips);
            return true;
        }
    }
}

// Engine stand-in (UnityEngine.SceneManagement): the live scene and the frame loop the host calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<(Object obj, float time)> s_pendingDestroys = new List<(Object, float)>();

        public static IEnumerable<GameObject> objects => s_objects.Where(o => !o.m_destroyed);

        internal static void Add(GameObject gameObject)
        {
            if (!s_objects.Contains(gameObject))
                s_objects.Add(gameObject);
        }

        internal static void Remove(GameObject gameObject) => s_objects.Remove(gameObject);
        internal static void DestroyLater(Object obj, float delay) => s_pendingDestroys.Add((obj, Time.time + delay));

        /// <summary>One frame: Start once for new components, then FixedUpdate and Update, then due destroys.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Component[] live = Live().ToArray();
            foreach (Component component in live.Where(c => !c.m_started && Alive(c)))
            {
                component.m_started = true;
                component.SendMessage("Start");
            }
            // FixedUpdate runs exactly once per Step here, while Unity runs it zero or more times
            // a frame to keep a fixed timestep.
            foreach (Component component in live)
            {
                if (Alive(component))
                    component.SendMessage("FixedUpdate");
            }
            foreach (Component component in live)
            {
                if (Alive(component))
                    component.SendMessage("Update");
            }
            foreach (var due in s_pendingDestroys.Where(p => p.time <= Time.time + 1E-4f).ToArray())
            {
                s_pendingDestroys.Remove(due);
                Object.Destroy(due.obj);
            }
        }

        /// <summary>Empties the scene, as loading a new one does.</summary>
        public static void Clear()
        {
            // Every object goes, unlike a Unity scene load, which keeps DontDestroyOnLoad objects.
            foreach (GameObject gameObject in s_objects.ToArray())
            {
                if (gameObject.transform.parent == null)
                    Object.Destroy(gameObject);
            }
            s_objects.Clear();
            s_pendingDestroys.Clear();
        }

        private static IEnumerable<Component> Live() =>
            s_objects.Where(go => go.activeInHierarchy && !go.m_destroyed).SelectMany(go => go.m_components).Where(c => !(c is Transform)).ToArray();

        private static bool Alive(Component component) =>
            !component.m_destroyed && !component.gameObject.m_destroyed && (!(component is Behaviour behaviour) || behaviour.enabled);
    }
}

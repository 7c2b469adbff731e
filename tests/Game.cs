// Test helper: the plug-ins loaded once, as the start loads them; each test plays on a fresh stage and reads the
// lines the game printed.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BrolyExample;
using NS_Broly;
using NS_KingModUtilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrolyZMod.Tests
{
    public static class Game
    {
        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> LoadLog;

        static Game()
        {
            Debug.logMessageReceived += Log.Add;
            Chainloader.LoadPlugins(typeof(MainPlugin).Assembly, typeof(BrolyCharacterMainPlugin).Assembly);
            LoadLog = Log.ToList();
        }

        /// <summary>A fresh stage with the commands played on it.</summary>
        public static PlayScript Play(params string[] lines)
        {
            SceneManager.Clear();
            Log.Clear();
            var script = new PlayScript();
            foreach (string line in lines) script.Do(line);
            return script;
        }

        public static IEnumerable<string> Lines(string start) => Log.Where(l => l.StartsWith(start));
    }
}

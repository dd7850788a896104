using System;
using System.IO;
using System.Linq;
using OpenWorldExplorer.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The controllers and the stand-in's runner are static: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpenWorldExplorer.Tests
{
    /// <summary>
    /// Starts the program's scenes on a bundle root and reads what they built.
    /// </summary>
    public static class TestWorld
    {
        public static readonly string repository = FindRepository();
        public static readonly string sampleRoot = Path.Combine(repository, "bundles") + "/";

        /// <summary>
        /// Loads the start menu, presses Play and runs frames until the game scene is idle.
        /// </summary>
        public static void StartGame(string bundleRootPath, bool useWeb = false)
        {
            ShowStartMenu(bundleRootPath, useWeb);
            Scenes.playButton.onClick.Invoke();
            Runner.RunUntilIdle();
        }

        public static void ShowStartMenu(string bundleRootPath, bool useWeb = false)
        {
            Scenes.Register(bundleRootPath, useWeb);
            SceneManager.LoadScene(0);
            Runner.RunUntilIdle();
        }

        public static void MovePlayer(float x, float z)
        {
            PlayerState.position = new Vector3(x, 0.0f, z);
            Runner.RunUntilIdle();
        }

        /// <summary>
        /// The tiles that hold entities, as "u,v" in order.
        /// </summary>
        public static string[] Tiles()
        {
            return Program.EntitiesByTile().Select(tile => tile.Key).OrderBy(tile => tile, StringComparer.Ordinal).ToArray();
        }

        public static string Hud(string token)
        {
            return Scenes.hudTexts[Array.IndexOf(Scenes.hudTokens, token)].text;
        }

        /// <summary>
        /// A copy of the sample world in a new folder, for a test to change.
        /// </summary>
        public static string CopySample()
        {
            string root = Path.Combine(Path.GetTempPath(), "owe-" + Guid.NewGuid().ToString("N")) + "/";
            foreach (string file in Directory.GetFiles(sampleRoot, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(root, Path.GetRelativePath(sampleRoot, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return root;
        }

        public static void Rewrite(string root, string file, string oldText, string newText)
        {
            string path = Path.Combine(root, file);
            File.WriteAllText(path, File.ReadAllText(path).Replace(oldText, newText));
        }

        /// <summary>
        /// What the action logs through Debug.Log.
        /// </summary>
        public static string CaptureLog(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        private static string FindRepository()
        {
            string folder = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "bundles")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return folder;
        }
    }
}

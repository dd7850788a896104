/*
 * Drives the game from the console through the engine's frame runner. It registers the two scene
 * set-ups and loads scene 0, then presses buttons or moves the player, each time running frames
 * until idle before it reads any state. The objects it reads (overlay, buttons, HUD texts, minimap
 * root) are the static fields Scenes fills in during each set-up, so they are only meaningful
 * after the matching RunUntilIdle. Numbers are parsed and printed with the invariant culture so
 * that every locale gets the same output. Main returns 1 only when the quit button's handler lets
 * control come back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OpenWorldExplorer.Example
{
    /// <summary>
    /// The start: plays the Unity player's part. Usage: [--web] [BUNDLE_ROOT] [X,Z ...]. It loads
    /// the start menu, presses Play, moves the player to each X,Z, presses the exit button, then
    /// Exit, and prints what a player would see at each step.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool useWeb = args.Contains("--web");
            List<string> rest = args.Where(arg => arg != "--web").ToList();
            // "--web" may stand anywhere; the first remaining argument is the bundle root only if
            // it is not an X,Z pair, so "1,2 3,4" keeps "bundles/" and uses both as positions.
            string root = (rest.Count > 0 && !IsPosition(rest[0])) ? rest[0] : "bundles/";
            if (useWeb && !root.Contains("://"))
            {
                root = new Uri(Path.GetFullPath(root)).AbsoluteUri;
            }
            // GameSceneController expects the root to end with '/', whether or not the user typed
            // one.
            root = root.EndsWith("/") ? root : root + "/";

            Scenes.Register(root, useWeb);
            SceneManager.LoadScene(0);
            Runner.RunUntilIdle();
            // raycastTarget false is what lets clicks pass through the overlay.
            Console.WriteLine("Start menu: overlay alpha " + Format(Scenes.overlay.color.a) +
                              ", clicks pass through: " + !Scenes.overlay.raycastTarget);

            // The frames that follow carry the load of scene 1 and the game controller's loading
            // coroutine to their end.
            Scenes.playButton.onClick.Invoke();
            Runner.RunUntilIdle();
            Console.WriteLine("Play: overlay alpha " + Format(Scenes.overlay.color.a) + ", game scene started");
            PrintGameScene();

            foreach (string position in rest.Where(IsPosition))
            {
                string[] xz = position.Split(',');
                // Only X and Z are taken; Y is 0. GameSceneController.Update picks up the new
                // position on the next frame and streams tiles when u or v changes.
                PlayerState.position = new Vector3(Parse(xz[0]), 0.0f, Parse(xz[1]));
                Runner.RunUntilIdle();
                Console.WriteLine("Player moved to " + PlayerState.position);
                PrintGameScene();
            }

            Scenes.exitButton.onClick.Invoke();
            Runner.RunUntilIdle();
            // The count shows which entities World.Active still holds after the game scene was
            // left.
            Console.WriteLine("Exit button: start menu, overlay alpha " + Format(Scenes.overlay.color.a) +
                              ", entities left: " + World.Active.EntityManager.GetAllEntities(Allocator.Temp).Length);

            Console.WriteLine("Exit: fading, then quitting");
            // Flushed first, so nothing printed so far is lost if quitting ends the process.
            Console.Out.Flush();
            Scenes.quitButton.onClick.Invoke();
            Runner.RunUntilIdle();
            Console.WriteLine("The process is still running: Exit did not end it");
            return 1;
        }

        private static void PrintGameScene()
        {
            foreach (UnityEngine.UI.Text text in Scenes.hudTexts)
            {
                // Multi-line HUD text is joined on one line with " | ".
                Console.WriteLine("  HUD " + text.gameObject.name + ": " + text.text.Replace("\n", " | "));
            }

            // Ordinal sorting keeps the order independent of culture: "-1,0", "0,0", "1,0",
            // "10,0", "2,0".
            Console.WriteLine("  Entities by tile: " + string.Join(", ", EntitiesByTile()
                .OrderBy(tile => tile.Key, StringComparer.Ordinal).Select(tile => "(" + tile.Key + "): " + tile.Count())));
            Console.WriteLine("  Minimap root at (" + Format(Scenes.game.minimapRoot.anchoredPosition) +
                              "), tiles at (" + string.Join(") (", MinimapTiles()) + ")");
        }

        /// <summary>
        /// The entities of World.Active by their tile, as "u,v".
        /// </summary>
        public static ILookup<string, Entity> EntitiesByTile()
        {
            EntityManager manager = World.Active.EntityManager;
            NativeArray<Entity> entities = manager.GetAllEntities(Allocator.Temp);
            // Copied into a managed array so that the temporary native array can be disposed; the
            // key function below only touches the copy.
            Entity[] all = Enumerable.Range(0, entities.Length).Select(i => entities[i]).ToArray();
            entities.Dispose();
            return all.ToLookup(entity =>
            {
                // Each entity is read for its LocationPositionComponent, whose u and v form the
                // key.
                LocationPositionComponent tile = manager.GetSharedComponentData<LocationPositionComponent>(entity);
                return tile.u + "," + tile.v;
            });
        }

        /// <summary>
        /// The minimap tiles' positions, as "x,y", by x, then y.
        /// </summary>
        public static string[] MinimapTiles()
        {
            Transform minimapRoot = Scenes.game.minimapRoot;
            // Children are cast to RectTransform and sorted by x, then y, so the output does not
            // depend on child order.
            return Enumerable.Range(0, minimapRoot.childCount)
                .Select(i => ((RectTransform)minimapRoot.GetChild(i)).anchoredPosition)
                .OrderBy(tile => tile.x).ThenBy(tile => tile.y).Select(Format).ToArray();
        }

        private static bool IsPosition(string arg)
        {
            string[] xz = arg.Split(',');
            float value;
            // Exactly two parts, and each must parse as an invariant-culture float: "1.5,-2" is a
            // position, but "1,2,3" and "a,1" are not.
            return xz.Length == 2 && xz.All(part => float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out value));
        }

        private static float Parse(string value)
        {
            return float.Parse(value, CultureInfo.InvariantCulture);
        }

        private static string Format(float value)
        {
            // Always one decimal: 1 prints "1.0" and 0.5 prints "0.5".
            return value.ToString("0.0;-0.0;0.0", CultureInfo.InvariantCulture);
        }

        private static string Format(Vector2 value)
        {
            // Drops a zero decimal: 64 prints "64" and -32.5 prints "-32.5".
            return value.x.ToString("0.#;-0.#;0", CultureInfo.InvariantCulture) + "," +
                   value.y.ToString("0.#;-0.#;0", CultureInfo.InvariantCulture);
        }
    }
}

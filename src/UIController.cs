using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace OpenWorldExplorer
{
    /// <summary>
    /// Keeps a registry of UI Text elements keyed by string tokens, writes formatted game values
    /// into them, and wires known button tokens to a stored game scene controller. Init must run
    /// before any registration or setter because it creates the dictionary. Setters whose token was
    /// never registered do nothing, except SetPlayerPosition, which logs.
    /// </summary>
    public static class UIController
    {
        private static Dictionary<string, Text> textElements;
        private static GameSceneController gameController;

        public static void Init(GameSceneController _gameController)
        {
            gameController = _gameController;
            // Recreating the dictionary drops every token registered before, so each scene
            // registers its own elements afresh.
            textElements = new Dictionary<string, Text>();
        }

        public static void Init()
        {
            textElements = new Dictionary<string, Text>();
        }

        public static void Deinit()
        {
            textElements.Clear();
        }

        public static void InitTextElement(string token, Text text)
        {
            // With a duplicate token the first Text is kept and a log entry is written, so the
            // second element is never updated.
            if (textElements.ContainsKey(token))
            {
                OWEHelpers.Log("Token " + token + " already registered.");
                return;
            }
            textElements.Add(token, text);
        }

        public static void InitButton(string token, Button button)
        {
            switch (token)
            {
                case "button_exit":                         
                    // Uses the controller passed to Init(GameSceneController); the parameterless
                    // Init does not set it.
                    button.onClick.AddListener(gameController.LoadStartScene);
                    break;
                default:
                    OWEHelpers.Log("Button token " + token + " is unknown");
                    break;
            }
        }

        public static void SetFPS(float value)
        {
            string token = "fps_counter";

            if (textElements.ContainsKey(token))
            {
                // The custom format gives one decimal and no leading zero below one. For example,
                // 59.87 becomes "FPS: 59.9" and 0.5 becomes "FPS: .5".
                textElements[token].text = "FPS: " + value.ToString("##.0");
            }
        }

        public static void SetPlayerPosition(Vector3 value)
        {
            string token = "player_position";

            if (textElements.ContainsKey(token))
            {
                textElements[token].text = value.ToString();
            }
            else
            {
                OWEHelpers.Log("no token " + token);
            }
        }

        public static void SetPlayerVelocity(Vector3 value)
        {
            string token = "player_velocity";

            if (textElements.ContainsKey(token))
            {
                textElements[token].text = value.ToString();
            }
        }

        public static void SetAssetbundlesContent(Dictionary<string, int> assetBundles)
        {
            string token = "assetbundles_content";

            if (textElements.ContainsKey(token))
            {
                List<string> list = new List<string>();
                list.Add("Total loaded bundles: " + assetBundles.Count.ToString());
                foreach (string bundleKey in assetBundles.Keys)
                {
                    list.Add(bundleKey + ": " + assetBundles[bundleKey].ToString());
                }
                // For example, {a:3, b:1} yields "Total loaded bundles: 2", then "a: 3" and "b: 1"
                // on separate lines, in dictionary enumeration order.
                textElements[token].text = string.Join("\n", list);
            }
        }

        public static void SetLoadingContent(string message)
        {
            string token = "loading_content";

            if (textElements.ContainsKey(token))
            {
                textElements[token].text = "Loading: " + message;
            }
        }

        public static void SetTech(string message)
        {
            string token = "tech_text";

            if (textElements.ContainsKey(token))
            {
                // Appends rather than replaces, so messages build up one per line.
                textElements[token].text += "\n" + message;
            }
        }
    }
}

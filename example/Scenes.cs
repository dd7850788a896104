/*
 * Builds the two scenes' objects in code. Register stores one set-up per build index, and every
 * later load of that index runs it again, overwriting the static fields Program reads. The start
 * menu's overlay starts as fully opaque black and is handed to the menu controller with fade speed
 * 2. Play and Exit go to that controller. The game scene gets its controller with the bundle
 * settings, then one text per HUD token with an initializer carrying the token, and an exit button
 * with an initializer for "button_exit".
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace OpenWorldExplorer.Example
{
    /// <summary>
    /// What the two Unity scenes hold: their objects, inspector values and button wiring, and
    /// nothing more. Scene 0 is the start menu, scene 1 the game scene.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The tokens also name the text objects, so Program prints the HUD lines under these names
        /// and in this order.
        /// </summary>
        public static readonly string[] hudTokens =
        {
            "fps_counter", "player_position", "player_velocity", "assetbundles_content", "loading_content", "tech_text"
        };

        public static Image overlay;
        public static StartSceneController menu;
        public static Button playButton;
        public static Button quitButton;

        public static GameSceneController game;
        public static Text[] hudTexts;
        public static Button exitButton;

        public static void Register(string bundleRootPath, bool useWeb)
        {
            SceneManager.AddScene(0, SetUpStartMenu);
            // The lambda keeps the root and the web flag, so each later load of scene 1 (Play
            // again after the exit button) gets the same settings.
            SceneManager.AddScene(1, () => SetUpGameScene(bundleRootPath, useWeb));
        }

        private static void SetUpStartMenu()
        {
            overlay = new GameObject("FadeScreen").AddComponent<Image>();
            overlay.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);

            menu = new GameObject("StartSceneController").AddComponent<StartSceneController>();
            menu.fadeScreen = overlay;
            menu.fadeSpeed = 2.0f;

            playButton = new GameObject("Play").AddComponent<Button>();
            // The lambda reads the menu field when clicked, so it reaches whichever menu the
            // latest set-up created.
            playButton.onClick.AddListener(() => menu.LoadScene(1));
            quitButton = new GameObject("Exit").AddComponent<Button>();
            // The method group is bound to this set-up's menu instance when the listener is added.
            quitButton.onClick.AddListener(menu.Exit);
        }

        private static void SetUpGameScene(string bundleRootPath, bool useWeb)
        {
            // Added first, so its Start runs UIController.Init before the HUD elements register.
            game = new GameObject("GameSceneController").AddComponent<GameSceneController>();
            game.bundleRootPath = bundleRootPath;
            game.useWeb = useWeb;
            game.manifestBundleName = "bundles";
            game.locationsFolder = "locations";
            game.globalLocationName = "world";
            game.locationPrefix = "loc";
            game.minimapRoot = (RectTransform)new GameObject("MinimapRoot").transform;
            game.minimapSize = 256;
            game.minimapLocationSize = 64;
            game.mapColor = new Color(1.0f, 1.0f, 1.0f, 0.8f);

            hudTexts = hudTokens.Select(token =>
            {
                GameObject textObject = new GameObject(token);
                Text text = textObject.AddComponent<Text>();
                // Any HUD line that still prints "New Text" was never rewritten after set-up.
                text.text = "New Text";
                textObject.AddComponent<UI_ElementTextInitializer>().token = token;
                return text;
            }).ToArray();

            GameObject exitObject = new GameObject("ExitButton");
            exitButton = exitObject.AddComponent<Button>();
            // No listener is added here, so pressing this button in Program does something only if
            // the initializer with token "button_exit" adds one.
            exitObject.AddComponent<UI_ElementButtonInitializer>().token = "button_exit";
        }
    }
}

/*
 * Xunit facts that drive the example through its start menu and game scenes on the sample bundle
 * root, then check what the player would see: entities per tile, navmesh data, minimap tiles, HUD
 * texts and the fade overlay. Most tests start through TestWorld, which loads scene 0, presses
 * Play and runs frames until idle, so the assertions read state only after pending work has
 * finished. World.Active and the controllers are static and carry over from test to test, which is
 * why test parallelization is off and why checks compare against counts taken first. One test runs
 * the example as a separate process to observe how it exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OpenWorldExplorer.Example;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace OpenWorldExplorer.Tests
{
    /// <summary>
    /// One test a job, through the program's own scenes on the sample world.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The 2x2 start block as "u,v" strings, in the ordinal order that TestWorld.Tiles returns.
        /// </summary>
        private static readonly string[] startBlock = { "0,0", "0,1", "1,0", "1,1" };

        [Fact]
        public void StartMenuFadesInClearsOldEntitiesAndPlayFadesOutBeforeLoading()
        {
            EntityManager manager = World.Active.EntityManager;
            // An entity left in the static world, so the zero count below proves the start menu
            // removed it.
            manager.CreateEntity(manager.CreateArchetype(typeof(Translation)));

            TestWorld.ShowStartMenu(TestWorld.sampleRoot);
            Image overlay = Scenes.overlay;
            Assert.Equal(0, World.Active.EntityManager.GetAllEntities(Allocator.Temp).Length);
            Assert.True(overlay.color.a <= 0.0f);
            Assert.False(overlay.raycastTarget);

            // -1 means scene 1 never loaded, which fails the final check.
            float alphaAtLoad = -1.0f;
            // The action records the overlay's alpha when scene 1 loads, so the check at the end
            // tests the order: the fade out must reach full alpha before loading.
            SceneManager.AddScene(1, () => alphaAtLoad = overlay.color.a);
            Scenes.playButton.onClick.Invoke();
            // Right after the click, before any frame runs, the overlay already blocks input.
            Assert.True(overlay.raycastTarget);
            Runner.RunUntilIdle();
            Assert.True(alphaAtLoad >= 1.0f);
        }

        [Fact]
        public void ExitFadesThenQuitsAndEndsTheProcess()
        {
            // Runs the example as its own process with the bundle folder relative to the
            // repository, because quitting ends the whole process.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", typeof(Scenes).Assembly.Location + " bundles/")
            {
                WorkingDirectory = TestWorld.repository,
                RedirectStandardOutput = true
            };
            using (Process example = Process.Start(start))
            {
                string output = example.StandardOutput.ReadToEnd();
                // A hang fails the test after 60000 ms instead of blocking the run.
                Assert.True(example.WaitForExit(60000));
                // The exit message must be the last output, so nothing prints after the quit.
                Assert.EndsWith("Exit: fading, then quitting\n", output);
                // Killed by the code right after Application.Quit.
                Assert.Equal(137, example.ExitCode);
            }
        }

        [Fact]
        public void GameSceneBuildsTheClippedStartBlockWithNavmeshAndCounts()
        {
            // NavMesh.addedData keeps entries from earlier tests, so Skip keeps only this game's
            // additions, of which exactly one, named world, is expected.
            int navmeshes = NavMesh.addedData.Count;
            TestWorld.StartGame(TestWorld.sampleRoot);

            Assert.Equal(startBlock, TestWorld.Tiles());
            Assert.Equal(6, Program.EntitiesByTile().Sum(tile => tile.Count()));
            Assert.Equal("world", NavMesh.addedData.Skip(navmeshes).Single().name);
            // minimap/blank 4 matches the four start tiles and the mesh chain's 6 matches the 6
            // entities; the total 5 is the number of bundle names listed.
            Assert.Equal("Total loaded bundles: 5\nminimap/blank: 4\nmesh/cube: 6\nmaterial/stone: 6\n" +
                         "texture/stone: 6\nshader/standard: 6", TestWorld.Hud("assetbundles_content"));

            // Tile (1,0): its root transform moves it by 64 along x; the item is at (8, 1, -8), scale 2.
            EntityManager manager = World.Active.EntityManager;
            // Single also asserts that tile (1,0) holds exactly one entity.
            Entity block = Program.EntitiesByTile()["1,0"].Single();
            Translation translation = manager.GetComponentData<Translation>(block);
            // x is 64 + 8 = 72.
            Assert.Equal(new[] { 72.0f, 1.0f, -8.0f }, new[] { translation.Value.x, translation.Value.y, translation.Value.z });
            Assert.Equal(2.0f, manager.GetComponentData<Scale>(block).Value);
        }

        [Fact]
        public void MovingTwoTilesAlongUDropsTheTilesBehindAndLoadsThoseAhead()
        {
            TestWorld.StartGame(TestWorld.sampleRoot);
            // 128 along x is two 64-unit tiles, putting the player in tile (2,0): the loaded u
            // range shifts from 0..1 to 1..3, and v stays 0..1 because the world ends at v 1.
            TestWorld.MovePlayer(128.0f, 0.0f);

            Assert.Equal(new[] { "1,0", "1,1", "2,0", "2,1", "3,0", "3,1" }, TestWorld.Tiles());
            // Minimap keys are world positions, u and v times 64, so "192,64" is tile (3,1).
            Assert.Equal(new[] { "64,0", "64,64", "128,0", "128,64", "192,0", "192,64" }, Program.MinimapTiles());
            Assert.Equal("Total loaded bundles: 5\nminimap/blank: 6\nmesh/cube: 9\nmaterial/stone: 9\n" +
                         "texture/stone: 9\nshader/standard: 9", TestWorld.Hud("assetbundles_content"));
        }

        [Fact]
        public void AllSlotsTakenEvictsTheFarthestTileFirst()
        {
            string root = TestWorld.CopySample();
            // Widens the world from 3 by 1 to 9 by 9, so the blocks around u 2, 5 and 8 all lie
            // inside it.
            TestWorld.Rewrite(root, "locations/world/world.xml", "max_u=\"3\" max_v=\"1\"", "max_u=\"9\" max_v=\"9\"");
            TestWorld.StartGame(root);

            // 4 slots from the start block, 8 more around (2,2) and 9 around (5,2): the block around
            // (8,2) takes the last 4, then each of its other 5 tiles evicts the farthest one.
            LoadLocationsController.UpdateLoadLocation(2, 2);
            LoadLocationsController.UpdateLoadLocation(5, 2);
            LoadLocationsController.UpdateLoadLocation(8, 2);
            Runner.RunUntilIdle();

            // Reads the slots still in use as "u,v"; Distinct folds a tile held twice, so the
            // count is of tiles.
            string[] slots = LoadLocationsController.emitedLocations.Where(slot => slot.boolValue)
                .Select(slot => slot.intValue01 + "," + slot.intValue02).Distinct().ToArray();
            // 25 = 4 + 8 + 9 + 4: every slot ends up used.
            Assert.Equal(25, slots.Length);
            // The five evicted tiles, all at u 0 or 1, far from u 8.
            Assert.Empty(slots.Intersect(new[] { "0,0", "0,1", "1,3", "1,0", "1,1" }));
            // Only two tiles hold entities though 25 slots are taken, so a used slot does not mean
            // a built tile.
            Assert.Equal(new[] { "2,1", "3,1" }, TestWorld.Tiles());
        }

        [Fact]
        public void MinimapDrawsEachLoadedTileOnceAndScrollsOppositeThePlayer()
        {
            TestWorld.StartGame(TestWorld.sampleRoot);
            Image tile = Scenes.game.minimapRoot.GetChild(0).GetComponent<Image>();
            // Hands back the sprite of a tile already drawn, so the check below proves a repeat
            // adds no second minimap tile.
            UIMinimapController.AddLocationMinimap(tile.sprite, 0, 0);
            TestWorld.MovePlayer(10.0f, 20.0f);

            Assert.Equal(new[] { "0,0", "0,64", "64,0", "64,64" }, Program.MinimapTiles());
            Assert.Equal(64, tile.sprite.texture.width);
            Assert.Equal(0.8f, tile.color.a);
            Vector2 root = Scenes.game.minimapRoot.anchoredPosition;
            // The root's anchored position is the player's x and z negated, so the map scrolls
            // opposite to the player.
            Assert.Equal(new[] { -10.0f, -20.0f }, new[] { root.x, root.y });
        }

        [Fact]
        public void HudTextsKeepTheFirstRegistrationAndFormatEachSetter()
        {
            TestWorld.StartGame(TestWorld.sampleRoot);
            GameObject second = new GameObject("second");
            Text secondText = second.AddComponent<Text>();
            second.AddComponent<UI_ElementTextInitializer>().token = "tech_text";
            // One frame lets the second initializer register; its console output is kept for the
            // check below.
            string log = TestWorld.CaptureLog(() => Runner.RunFrame());

            UIController.SetTech("one");
            UIController.SetTech("two");
            UIController.SetFPS(59.94f);
            string fps = TestWorld.Hud("fps_counter");
            UIController.SetFPS(0.5f);
            UIController.SetPlayerVelocity(new Vector3(1.0f, 2.5f, -3.0f));

            Assert.Contains("Token tech_text already registered.", log);
            // The duplicate's text stays empty, so setters write only to the first Text registered
            // for a token.
            Assert.Equal("", secondText.text);
            // Each SetTech call adds a newline and its text, so two calls from an empty text give
            // "\none\ntwo".
            Assert.Equal("\none\ntwo", TestWorld.Hud("tech_text"));
            Assert.Equal("FPS: 59.9", fps);
            // One decimal, and 0.5 shows as ".5", with no leading zero.
            Assert.Equal("FPS: .5", TestWorld.Hud("fps_counter"));
            Assert.Equal("(1.0, 2.5, -3.0)", TestWorld.Hud("player_velocity"));
            // Position is never set here, so it keeps the zero vector in Vector3's one-decimal
            // format.
            Assert.Equal("(0.0, 0.0, 0.0)", TestWorld.Hud("player_position"));
        }

        [Fact]
        public void ExitButtonReturnsToTheStartMenuWithEveryControllerDeinitialised()
        {
            TestWorld.StartGame(TestWorld.sampleRoot);
            GameSceneController game = Scenes.game;
            // Keeps the position Text itself, index 1 of hudTexts, since it is read after the game
            // scene is left.
            Text position = Scenes.hudTexts[1];
            GameObject unknown = new GameObject("unknown");
            Button unknownButton = unknown.AddComponent<Button>();
            unknown.AddComponent<UI_ElementButtonInitializer>().token = "button_unknown";
            string log = TestWorld.CaptureLog(() => Runner.RunFrame());
            // The unknown-token message comes from the frame above, at registration; the click
            // afterwards must leave the game scene in place, which Same checks.
            unknownButton.onClick.Invoke();
            Assert.Contains("Button token button_unknown is unknown", log);
            Assert.Same(game, Scenes.game);

            Scenes.exitButton.onClick.Invoke();
            Runner.RunUntilIdle();
            // These calls come after the exit, so the checks below prove that a deinitialised
            // minimap and HUD ignore them: the root stays at x 0 and the position text at zero.
            UIMinimapController.UpdateMinimap(new Vector2(100.0f, 100.0f));
            UIController.SetPlayerPosition(new Vector3(5.0f, 5.0f, 5.0f));

            Assert.False(Scenes.overlay.raycastTarget);
            Assert.Equal(0, World.Active.EntityManager.GetAllEntities(Allocator.Temp).Length);
            Assert.All(LoadLocationsController.emitedLocations, slot => Assert.False(slot.boolValue));
            Assert.Equal(0, game.minimapRoot.childCount);
            Assert.Equal(0.0f, game.minimapRoot.anchoredPosition.x);
            Assert.Equal("(0.0, 0.0, 0.0)", position.text);
        }

        [Fact]
        public void WebModeLoadsTheSameTilesFromAFileRoot()
        {
            // The same sample folder, given as a file URI with useWeb on, must give the same
            // tiles.
            TestWorld.StartGame(new Uri(TestWorld.sampleRoot).AbsoluteUri, true);

            Assert.Equal(startBlock, TestWorld.Tiles());
            Assert.Contains("mesh/cube: 6", TestWorld.Hud("assetbundles_content"));
        }
    }
}

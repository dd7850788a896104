/*
 * Xunit tests of failure paths and helper rules. Each theory case breaks a copy of the sample
 * world in one way, starts the game with the log captured, then checks the expected message and
 * that no tile, minimap child or HUD count appears. The other facts swap a material dependency for
 * one of unknown type, and call the load-sequence and array-union helpers directly.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace OpenWorldExplorer.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The empty string takes the last branch below, so the manifest file itself is missing.
        /// </summary>
        [Theory]
        [InlineData("locations/world ", "Hash for locations/world invalid.")]
        [InlineData("navmesh/world ", "Navmesh data has invalid hash.")]
        [InlineData("", "Manifest asset is null.")]
        [InlineData("navmesh/world", "Navmesh bundle navmesh/world has invalid bundle.")]
        public void AMissingStartBundleIsLoggedAndNothingStreams(string droppedLine, string message)
        {
            string root = TestWorld.CopySample();
            string manifest = Path.Combine(root, "bundles", "AssetBundleManifest");
            // A manifest line ends with a space; with none, the bundle's folder is dropped instead.
            if (droppedLine.EndsWith(" "))
            {
                // With the trailing space kept, StartsWith removes that bundle's line and not
                // lines of longer names that begin with the same text.
                File.WriteAllLines(manifest, File.ReadAllLines(manifest).Where(line => !line.StartsWith(droppedLine)));
            }
            else if (droppedLine.Length > 0)
            {
                Directory.Delete(Path.Combine(root, droppedLine), true);
            }
            else
            {
                File.Move(manifest, manifest + ".moved");
            }

            string log = TestWorld.CaptureLog(() => TestWorld.StartGame(root));

            Assert.Contains(message, log);
            // No tile is built, whichever start bundle failed.
            Assert.Empty(TestWorld.Tiles());
            Assert.Equal(0, Example.Scenes.game.minimapRoot.childCount);
            Assert.Equal("", TestWorld.Hud("assetbundles_content"));
        }

        [Fact]
        public void AMaterialDependencyOfUnknownTypeMakesNoEntityButTheMeshIsCounted()
        {
            string root = TestWorld.CopySample();
            // Puts effects/glow where the material's dependency texture/stone was listed.
            TestWorld.Rewrite(root, "bundles/AssetBundleManifest", " texture/stone shader", " effects/glow shader");

            string log = TestWorld.CaptureLog(() => TestWorld.StartGame(root));

            Assert.Contains("Dep effects/glow for the material material/stone is unknown type.", log);
            Assert.Empty(TestWorld.Tiles());
            // The total drops from 5 to 3 as material/stone and texture/stone leave the list; the
            // mesh still counts 6 though no entity was built.
            Assert.Equal("Total loaded bundles: 3\nminimap/blank: 4\nmesh/cube: 6\nshader/standard: 6",
                TestWorld.Hud("assetbundles_content"));
        }

        [Fact]
        public void LoadSequenceIsClippedAtTheCornerAndBundleListsKeepRepeats()
        {
            IntInt[] sequence = OWEHelpers.FormLoadSequence(3, 1, 0, 3, 0, 1);
            // The four tiles returned, with u in 2..3 and v in 0..1, start at (3,1) and step along
            // u before v.
            Assert.Equal(new[] { "3,1", "2,1", "3,0", "2,0" }, sequence.Select(tile => tile.value01 + "," + tile.value02));

            // Each entry stands for one counter increase, so a tile loaded twice gives both back.
            Assert.Equal(new[] { "mesh/cube", "minimap/blank", "mesh/cube" },
                OWEHelpers.UnionArrays(new[] { "mesh/cube", "minimap/blank" }, new[] { "mesh/cube" }));
        }
    }
}

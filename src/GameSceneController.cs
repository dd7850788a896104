using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

namespace OpenWorldExplorer
{
    /// <summary>
    /// Game scene start: loads the manifest, the global location data and the navmesh, then
    /// streams the tiles around the player as it moves, with the minimap and the HUD position.
    /// </summary>
    public class GameSceneController : MonoBehaviour
    {
        // Ends with '/'; a file:// or web address when useWeb is set.
        public string bundleRootPath;
        public string manifestBundleName;
        public string locationsFolder;
        public string globalLocationName;
        public string locationPrefix;
        public bool ignoreCache;
        public bool useWeb;

        public RectTransform minimapRoot;
        public int minimapSize;
        public int minimapLocationSize;
        public Color mapColor;

        private bool isLoaded;
        private float locationSize;
        private int currentU;
        private int currentV;

        void Start()
        {
            UIController.Init(this);
            LoadLocationsController.PreInit(ignoreCache, bundleRootPath, locationsFolder, useWeb);
            StartCoroutine(StartProcess());
        }

        private IEnumerator StartProcess()
        {
            InitialLoaderDataClass loaderData = new InitialLoaderDataClass();
            yield return LoadLocationsController.InitialLoaderProcess(manifestBundleName, globalLocationName, loaderData);

            // On a failure the loader has logged why, and nothing is streamed.
            if (!loaderData.isFail)
            {
                locationSize = loaderData.locationSize;
                UIMinimapController.Init(this, minimapRoot, minimapSize, minimapLocationSize, locationSize, mapColor);
                LoadLocationsController.Init(loaderData.minU, loaderData.maxU, loaderData.minV, loaderData.maxV,
                                             locationPrefix, this, loaderData.manifest);
                if (loaderData.navmesh != null)
                {
                    NavMesh.AddNavMeshData(loaderData.navmesh);
                }

                PlayerState.position = loaderData.startPositions[0];
                currentU = LocationIndex(PlayerState.position.x);
                currentV = LocationIndex(PlayerState.position.z);
                LoadLocationsController.UpdateLoadLocation(currentU, currentV);
                isLoaded = true;
            }
        }

        void Update()
        {
            if (isLoaded)
            {
                Vector3 position = PlayerState.position;
                int u = LocationIndex(position.x);
                int v = LocationIndex(position.z);
                if (u != currentU || v != currentV)
                {
                    LoadLocationsController.DeleteLocations(u, v, u != currentU, v != currentV);
                    LoadLocationsController.UpdateLoadLocation(u, v);
                    currentU = u;
                    currentV = v;
                }

                UIMinimapController.UpdateMinimap(new Vector2(position.x, position.z));
                UIController.SetPlayerPosition(position);
            }
        }

        /// <summary>
        /// Tile u is centred on u times the location size, as the minimap draws it: with size 64,
        /// x from -32 up to 32 is tile 0.
        /// </summary>
        private int LocationIndex(float coordinate)
        {
            return Mathf.FloorToInt(coordinate / locationSize + 0.5f);
        }

        public void LoadStartScene()
        {
            LoadLocationsController.Deinit();
            UIMinimapController.Deinit();
            UIController.Deinit();
            SceneManager.LoadScene(0);
        }
    }
}

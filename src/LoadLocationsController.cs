/*
 * Streams grid locations in and out around a (u, v) cell. Load and delete tasks run one at a time
 * in a coroutine on the MonoBehaviour given to Init, and each load reads a location's XML from an
 * asset bundle and creates static mesh entities tagged with the cell. Bundles are cached by link
 * and reference-counted per location, so a shared bundle survives deletions until one finds its
 * count at one. PreInit must precede Init, and InitialLoaderProcess separately reads the global
 * XML for bounds, navmesh and start positions. Deinit unloads all bundles and clears isActive,
 * which ends running coroutines at their next check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Rendering;

namespace OpenWorldExplorer
{
    public static class LoadLocationsController
    {
        /// <summary>
        /// Fixed 25-slot table of emitted locations: intValue01 and intValue02 hold u and v, and
        /// boolValue marks the slot as in use. When no slot is free, EmitLocation evicts the slot
        /// farthest from the new cell, so no more than 25 locations are marked emitted at once.
        /// </summary>
        public static IntIntBool[] emitedLocations;

        /// <summary>
        /// Prefix joined directly to each bundle link, as a file path or a URL depending on useWeb.
        /// No separator is inserted, so the prefix and the link must fit together as plain string
        /// concatenation.
        /// </summary>
        private static string bundleRootPath;
        /// <summary>
        /// Folder segment placed before location and global bundle names, as locationsFolder + "/"
        /// + name, when they are looked up in a manifest.
        /// </summary>
        private static string locationsFolder;
        /// <summary>
        /// Start of every per-location bundle and XML name, which LoadLocation builds as
        /// prefix_u_v.
        /// </summary>
        private static string locationPrefix;

        /// <summary>
        /// Host for every coroutine started here; destroying it or deactivating its GameObject
        /// stops the streaming coroutines.
        /// </summary>
        private static MonoBehaviour monobeh;

        /// <summary>
        /// Manifest consulted for the bundle hashes and material dependencies of every location
        /// load.
        /// </summary>
        private static AssetBundleManifest locationsManifest;
        /// <summary>
        /// Open bundles keyed by relative link. LoadAssetBundle adds an entry only when the link is
        /// absent, so each link is opened once. In web mode a stored value can be null, which is
        /// why readers check both the key and the value.
        /// </summary>
        private static Dictionary<string, AssetBundle> loadedBundles;
        /// <summary>
        /// Use count per bundle link. LoadGeometry and LoadMinimap raise it each time a location
        /// uses a bundle present in loadedBundles. DecreaseCounterForLoadedBundles lowers it, and
        /// unloads the bundle instead of lowering a count of one.
        /// </summary>
        private static Dictionary<string, int> bundlesCounts;

        /// <summary>
        /// Bundle links each location used, keyed by cell, as recorded by LoadLocationsStructure;
        /// DecreaseCounterForLoadedBundles walks this array entry by entry when the location is
        /// deleted.
        /// </summary>
        private static Dictionary<IntInt, string[]> locationBundles;

        /// <summary>
        /// Grid bounds given to Init and passed unchanged to OWEHelpers.FormLoadSequence on every
        /// position update.
        /// </summary>
        private static int locationMinU;
        private static int locationMaxU;
        private static int locationMinV;
        private static int locationMaxV;
        
        /// <summary>
        /// When set, web requests bypass the hash-keyed cache for every bundle, not only for the
        /// manifest bundle.
        /// </summary>
        private static bool ignoreCache;

        // Load and unload tasks.
        private static List<IntIntBool> loadTasks;
        /// <summary>
        /// Guard so that only one TryToRunLoadProcess loop drains loadTasks; a later call sees it
        /// set and ends, leaving its queued tasks to the loop already running.
        /// </summary>
        private static bool isTaskActive;

        // Scene objects controller.
        public static EntityManager manager;
        /// <summary>
        /// The archetype and the query are both built from this one array, so every entity
        /// InstantiateMesh creates matches staticObjectsGroup.
        /// </summary>
        public static ComponentType[] staticMeshComponents;
        public static EntityArchetype staticMeshType;
        /// <summary>
        /// Query over static meshes; DeleteOneLocation narrows it with a shared-component filter on
        /// LocationPositionComponent to reach one cell's entities.
        /// </summary>
        private static EntityQuery staticObjectsGroup;

        // Controll var.
        private static bool isActive;

        /// <summary>
        /// Chooses UnityWebRequest downloads over local file loading in LoadAssetBundle.
        /// </summary>
        private static bool useWeb;

        /// <summary>
        /// First setup step: allocates the tables and task list and sets isActive. Init writes into
        /// emitedLocations, so calling Init before PreInit would hit a null array.
        /// </summary>
        public static void PreInit(bool _ignoreCache, string _bundleRootPath, string _locationsFolder, bool _useWeb)
        {
            isActive = true;
            emitedLocations = new IntIntBool[25];
            loadedBundles = new Dictionary<string, AssetBundle>();
            bundlesCounts = new Dictionary<string, int>();
            locationBundles = new Dictionary<IntInt, string[]>();
            loadTasks = new List<IntIntBool>();
            isTaskActive = false;
            ignoreCache = _ignoreCache;
            bundleRootPath = _bundleRootPath;
            locationsFolder = _locationsFolder;
            useWeb = _useWeb;
        }

        /// <summary>
        /// Second setup step, run after PreInit. It stores the grid bounds and coroutine host,
        /// resets all 25 slots to empty, and builds the ECS archetype and query from World.Active.
        /// A repeated call resets the slots but leaves already created entities in place.
        /// </summary>
        public static void Init(int minU, int maxU, int minV, int maxV,  // Z-RIGHT
                                string _locationPrefix,
                                MonoBehaviour _monobeh,
                                AssetBundleManifest _locationsManifest)
        {
            locationPrefix = _locationPrefix;

            locationsManifest = _locationsManifest;

            locationMinU = minU;
            locationMaxU = maxU;
            locationMinV = minV;
            locationMaxV = maxV;

            monobeh = _monobeh;

            for (int i = 0; i < emitedLocations.Length; i++)
            {
                emitedLocations[i].intValue01 = 0;
                emitedLocations[i].intValue02 = 0;
                emitedLocations[i].boolValue = false;
            }

            // Every later entity create, set, filter and destroy goes through this one manager of
            // the default world.
            manager = World.Active.EntityManager;
            staticMeshComponents = new ComponentType[]
            {
                typeof(RenderMesh),
                typeof(Translation),
                typeof(Rotation),
                typeof(Scale),
                typeof(LocalToWorld),
                typeof(Static),

                // Additional.
                typeof(LocationPositionComponent)
            };
            staticMeshType = manager.CreateArchetype(staticMeshComponents);
            staticObjectsGroup = manager.CreateEntityQuery(staticMeshComponents);
        }

        /// <summary>
        /// Tears down streaming by dropping queued tasks and then, only while isActive is still
        /// set, unloading every bundle and emptying the bookkeeping. Clearing isActive last makes
        /// coroutines that are still running end at their next isActive check.
        /// </summary>
        public static void Deinit()
        {
            loadTasks.Clear();
            isTaskActive = false;

            if (isActive)
            {
                // Clear all assetbundles.
                foreach (string link in loadedBundles.Keys)
                {
                    // In web mode entries can be null, so each is checked before Unload(true),
                    // which also destroys the objects loaded from it.
                    if (loadedBundles[link] != null)
                        loadedBundles[link].Unload(true);
                }
                // Also unloads any bundle currently loaded that is not tracked in loadedBundles.
                AssetBundle.UnloadAllAssetBundles(true);
                loadedBundles.Clear();
                bundlesCounts.Clear();
                locationBundles.Clear();
                // Slots keep their stale u and v but are marked free, so GetFreeIndex can reuse
                // them.
                for (int i = 0; i < emitedLocations.Length; i++)
                    emitedLocations[i].boolValue = false;
            }

            isActive = false;
        }

        /// <summary>
        /// Queues a load task for each cell returned by OWEHelpers.FormLoadSequence, in that order,
        /// and then starts the drain loop. If a loop is already running, it picks up these tasks
        /// because it rereads loadTasks.Count at every step.
        /// </summary>
        public static void UpdateLoadLocation(int u, int v)
        {
            // Check is we in new location, load/delete locations.
            IntInt[] loadOrder = OWEHelpers.FormLoadSequence(u, v, locationMinU, locationMaxU, locationMinV, locationMaxV);

            for (int i = 0; i < loadOrder.Length; i++)
            {
                // boolValue true marks a load task; DeleteLocations queues false for deletes.
                loadTasks.Add(new IntIntBool() { boolValue = true, intValue01 = loadOrder[i].value01, intValue02 = loadOrder[i].value02 });
            }
            monobeh.StartCoroutine(TryToRunLoadProcess());
        }

        /// <summary>
        /// Queues deletions after a move. It first queues each emitted location two or more cells
        /// away on an enabled axis, then the cells exactly two away along the enabled axes.
        /// Example: at u=5 with useUDirection, an emitted location at u=3 is queued (|3-5|=2) and
        /// one at u=4 stays; cells (3,v) and (7,v) are queued whether they are emitted or not.
        /// </summary>
        public static void DeleteLocations(int u, int v, bool useUDirection, bool useVDirection)
        {
            // First, delete all location which not included in additional load process.
            for (int i = 0; i < emitedLocations.Length; i++)
            {
                IntIntBool location = emitedLocations[i];
                if (location.boolValue)
                {
                    if ((useUDirection && (Mathf.Abs(location.intValue01 - u) >= 2)) ||
                        (useVDirection && (Mathf.Abs(location.intValue02 - v) >= 2)))
                    {
                        loadTasks.Add(new IntIntBool()
                        {
                            boolValue = false,
                            intValue01 = location.intValue01,
                            intValue02 = location.intValue02
                        });
                    }
                }
            }

            // Delete asset by current direction.
            if (useUDirection)
            {
                // These ring cells may not be emitted. DeleteOneLocation then skips entity removal
                // but still deletes the minimap and lowers the bundle counts recorded for the
                // cell.
                loadTasks.Add(new IntIntBool() { boolValue = false, intValue01 = u - 2, intValue02 = v });
                loadTasks.Add(new IntIntBool() { boolValue = false, intValue01 = u + 2, intValue02 = v });
            }

            if (useVDirection)
            {
                loadTasks.Add(new IntIntBool() { boolValue = false, intValue01 = u, intValue02 = v - 2 });
                loadTasks.Add(new IntIntBool() { boolValue = false, intValue01 = u, intValue02 = v + 2 });
            }

            monobeh.StartCoroutine(TryToRunLoadProcess());
        }

        /// <summary>
        /// Frees the cell's slot, destroys its entities, removes its minimap and releases its
        /// bundles. Entity removal runs only for an emitted cell; the minimap and bundle steps run
        /// in every case.
        /// </summary>
        private static IEnumerator DeleteOneLocation(int u, int v)
        {
            IntBool indexData = GetIndexOfLocation(u, v); // Z-RIGHT
            if (indexData.boolValue)
            {
                emitedLocations[indexData.intValue] = new IntIntBool() { boolValue = false, intValue01 = 0, intValue02 = 0 };

                // Selects entities whose shared LocationPositionComponent equals this u and v,
                // which InstantiateMesh sets on every mesh entity. The filter stays on the query
                // until the next SetFilter.
                staticObjectsGroup.SetFilter(new LocationPositionComponent() { u = u, v = v });
                // Takes the whole matching set in one array for a single DestroyEntity call; the
                // Persistent allocation is disposed right after.
                NativeArray<Entity> entities = staticObjectsGroup.ToEntityArray(Allocator.Persistent);
                manager.DestroyEntity(entities);
                entities.Dispose();
            }

            // Delete UI Minimap.
            UIMinimapController.DeleteLocationMinimap(u, v);

            // Yielding the enumerator directly makes the task loop wait for the whole bundle
            // release before it runs the next task.
            yield return DecreaseCounterForLoadedBundles(u, v);
        }

        /// <summary>
        /// Reads the global description of the world. It opens the bundle at lastFolder to get its
        /// AssetBundleManifest, looks up globalLocationName inside locationsFolder, loads that
        /// bundle's XML and passes it to RecognizeGlobalLocationData. Results go into loaderData
        /// for the caller to read after the coroutine ends, and each failure path logs and sets
        /// isFail.
        /// </summary>
        public static IEnumerator InitialLoaderProcess(string lastFolder, string globalLocationName, InitialLoaderDataClass loaderData)
        {
            // Reset first, because every later step only ever sets it to true.
            loaderData.isFail = false;

            // forceIgnoreCache true selects the request without a hash, so in web mode this
            // manifest bundle is fetched fresh every time.
            yield return LoadAssetBundle(lastFolder, new Hash128(0, 0, 0, 0), true);
            if (loadedBundles.ContainsKey(lastFolder) && loadedBundles[lastFolder] != null)
            {
                AssetBundle lastFolderAssetBundle = loadedBundles[lastFolder];
                // A folder's manifest bundle carries its manifest under the asset name
                // AssetBundleManifest.
                AssetBundleManifest manifest = lastFolderAssetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
                loaderData.manifest = manifest;

                if (manifest != null)
                {
                    // Example: folder "locations" with name "world" gives "locations/world". It is
                    // looked up in the manifest just read, not in locationsManifest.
                    string globalLink = locationsFolder + "/" + globalLocationName;
                    Hash128 globalHash = manifest.GetAssetBundleHash(globalLink);
                    if (globalHash.isValid)
                    {
                        yield return LoadAssetBundle(globalLink, globalHash, false);

                        if (loadedBundles.ContainsKey(globalLink) && loadedBundles[globalLink] != null)
                        {
                            AssetBundle globalBundle = loadedBundles[globalLink];
                            // The XML inside the global bundle is named after the location plus
                            // .xml, e.g. "world" gives "world.xml".
                            AssetBundleRequest loader = globalBundle.LoadAssetAsync<TextAsset>(globalLocationName + ".xml");
                            while (!loader.isDone)
                                yield return null;
                            TextAsset text = (TextAsset)(loader.asset);

                            if (text != null)
                            {
                                yield return RecognizeGlobalLocationData(text, bundleRootPath, ignoreCache, manifest, loaderData);
                                // After parsing, the text is no longer needed. The entry is
                                // removed, so a later LoadAssetBundle for this link reopens it.
                                globalBundle.Unload(true);
                                loadedBundles.Remove(globalLink);
                            }
                            else
                            {
                                OWEHelpers.Log("Can't get text asset from the bundle " + loader.ToString());
                                loaderData.isFail = true;
                            }
                        }
                        else
                        {
                            OWEHelpers.Log("Can't get assetbundle from the path " + bundleRootPath + globalLink);
                            loaderData.isFail = true;
                        }
                    }
                    else
                    {
                        OWEHelpers.Log("Hash for " + globalLink + " invalid.");
                        loaderData.isFail = true;
                    }

                    // Unload(false) releases the manifest bundle but keeps the loaded manifest
                    // object usable through loaderData.manifest.
                    loadedBundles[lastFolder].Unload(false);
                    loadedBundles.Remove(lastFolder);
                }
                else
                {
                    loaderData.isFail = true;
                    OWEHelpers.Log("Manifest asset is null.");
                }
            }
            else
            {
                loaderData.isFail = true;
                OWEHelpers.Log("Fail to load manifset assetbundle.");
            }

            yield return null;
        }


        /// <summary>
        /// Parses the global XML. The size, navmesh and bounds nodes and their attributes are
        /// required, and the navmesh is loaded only when all of them are found. Start positions are
        /// read only if nothing has failed so far, including the navmesh load.
        /// </summary>
        private static IEnumerator RecognizeGlobalLocationData(TextAsset globalText, string rootPath, bool _ignoreCache, AssetBundleManifest manifest, InitialLoaderDataClass loaderData)
        {
            // YIELD.
            XmlDocument doc = new XmlDocument();
            // The whole document is parsed before the first yield, so parsing takes a single frame
            // regardless of size.
            doc.LoadXml(globalText.text);
            yield return null;

            XmlElement root = doc.DocumentElement;
            if (root != null)
            {
                XmlNode sizeNode = root.SelectSingleNode("size");
                XmlNode navmeshNode = root.SelectSingleNode("navmesh");
                XmlNode boundsNode = root.SelectSingleNode("bounds");
                XmlNode startPositionsNode = root.SelectSingleNode("start_positions");

                // Recognize root attributes.
                if (sizeNode != null && navmeshNode != null && boundsNode != null)
                {
                    XmlAttributeCollection sizeAttributes = sizeNode.Attributes;
                    XmlAttributeCollection navmeshAttributes = navmeshNode.Attributes;
                    XmlAttributeCollection boundsAttributes = boundsNode.Attributes;

                    if (sizeAttributes != null && navmeshAttributes != null && boundsAttributes != null)
                    {
                        XmlNode sizeValueAttribute = sizeAttributes.GetNamedItem("value");
                        XmlNode navmeshNameAttribute = navmeshAttributes.GetNamedItem("name");
                        XmlNode navmeshLinkAttribute = navmeshAttributes.GetNamedItem("link");
                        XmlNode boundsMinUAttribute = boundsAttributes.GetNamedItem("min_u");
                        XmlNode boundsMinVAttribute = boundsAttributes.GetNamedItem("min_v");
                        XmlNode boundsMaxUAttribute = boundsAttributes.GetNamedItem("max_u");
                        XmlNode boundsMaxVAttribute = boundsAttributes.GetNamedItem("max_v");

                        if (sizeValueAttribute != null)
                        {
                            if (navmeshNameAttribute != null && navmeshLinkAttribute != null)
                            {
                                if (boundsMinUAttribute != null && boundsMinVAttribute != null &&
                                    boundsMaxUAttribute != null && boundsMaxVAttribute != null)
                                {
                                    // Size is parsed with the invariant culture, so "12.5" reads
                                    // as 12.5 on any device locale. The integer bounds use
                                    // Convert.ToInt32 with the current culture.
                                    loaderData.locationSize = (float)Convert.ToDouble(sizeValueAttribute.Value,
                                        System.Globalization.CultureInfo.InvariantCulture);
                                    loaderData.minU = Convert.ToInt32(boundsMinUAttribute.Value);
                                    loaderData.minV = Convert.ToInt32(boundsMinVAttribute.Value);
                                    loaderData.maxU = Convert.ToInt32(boundsMaxUAttribute.Value);
                                    loaderData.maxV = Convert.ToInt32(boundsMaxVAttribute.Value);

                                    string navmeshName = navmeshNameAttribute.Value;
                                    string navmeshLink = navmeshLinkAttribute.Value;

                                    // Run inline, so a navmesh failure sets isFail before the
                                    // start position check below.
                                    yield return LoadNavmeshData(navmeshName, navmeshLink, rootPath, _ignoreCache, manifest, loaderData);
                                }
                                else
                                {
                                    loaderData.isFail = true;
                                    OWEHelpers.Log("Global locationa data does not contains min and max values for u and v.");
                                }
                            }
                            else
                            {
                                loaderData.isFail = true;
                                OWEHelpers.Log("Global location data does not contains navmesh name and link values.");
                            }
                        }
                        else
                        {
                            OWEHelpers.Log("Global location data does not contains location size value.");
                            loaderData.isFail = true;
                        }
                    }
                    else
                    {
                        OWEHelpers.Log("Global location data does not contains attributes for size, navmesh or bounds data.");
                        loaderData.isFail = true;
                    }
                }
                else
                {
                    OWEHelpers.Log("Global location data does not contains size, navmesh or bounds data");
                    loaderData.isFail = true;
                }

                // Recognize start position.
                if (!loaderData.isFail)
                {
                    // Each position child needs all three coordinates; a missing one skips only
                    // that position. Children with other names are ignored.
                    loaderData.startPositions = new List<Vector3>();
                    bool hasStartPosition = false;

                    if (startPositionsNode != null)
                    {
                        foreach (XmlNode xnode in startPositionsNode.ChildNodes)
                        {
                            if (xnode.Name == "position")
                            {
                                XmlAttributeCollection attributes = xnode.Attributes;
                                if (attributes != null)
                                {
                                    XmlNode posXAttribute = attributes.GetNamedItem("position_x");
                                    XmlNode posYAttribute = attributes.GetNamedItem("position_y");
                                    XmlNode posZAttribute = attributes.GetNamedItem("position_z");

                                    if (posXAttribute != null && posYAttribute != null && posZAttribute != null)
                                    {
                                        hasStartPosition = true;
                                        Vector3 startPosition = new Vector3((float)Convert.ToDouble(posXAttribute.Value,
                                                                        System.Globalization.CultureInfo.InvariantCulture),
                                                                        (float)Convert.ToDouble(posYAttribute.Value, System.Globalization.CultureInfo.InvariantCulture),
                                                                        (float)Convert.ToDouble(posZAttribute.Value,
                                                                        System.Globalization.CultureInfo.InvariantCulture));
                                        loaderData.startPositions.Add(startPosition);
                                    }
                                }
                            }
                        }
                    }

                    // Falls back to the origin, so startPositions holds at least one entry after a
                    // successful parse.
                    if (!hasStartPosition)
                        loaderData.startPositions.Add(new Vector3(0.0f, 0.0f, 0.0f));
                }
            }
            else
            {
                loaderData.isFail = true;
                OWEHelpers.Log("Can't recognize root element on the xml-file " + globalText.text);
            }

            yield return null;
        }

        /// <summary>
        /// Opens the navmesh bundle by the link from the global XML, using the hash from the given
        /// manifest. It loads the NavMeshData asset named inside it and then releases the bundle. A
        /// missing asset or one of another type leaves navmesh null without setting isFail.
        /// </summary>
        private static IEnumerator LoadNavmeshData(string name, string link, string rootPath, bool _ignoreCache, AssetBundleManifest manifest, InitialLoaderDataClass loadedData)
        {
            Hash128 navmeshHash = manifest.GetAssetBundleHash(link);
            if (navmeshHash.isValid)
            {
                yield return LoadAssetBundle(link, navmeshHash, false);

                // LoadAssetBundle reports its result only through loadedBundles, so success is
                // read from the key and the value there.
                if (loadedBundles.ContainsKey(link) && loadedBundles[link] != null)
                {
                    AssetBundleRequest loader = loadedBundles[link].LoadAssetAsync<NavMeshData>(name);
                    while (!loader.isDone)
                    {
                        yield return null;
                    }

                    loadedData.navmesh = loader.asset as NavMeshData;
                    // Unload(false) keeps the NavMeshData alive after the bundle is gone.
                    loadedBundles[link].Unload(false);
                    loadedBundles.Remove(link);
                }
                else
                {
                    // A missing navmesh bundle fails the initial loading, as an invalid hash does.
                    loadedData.isFail = true;
                    OWEHelpers.Log("Navmesh bundle " + link + " has invalid bundle.");
                }
            }
            else
            {
                loadedData.isFail = true;
                OWEHelpers.Log("Navmesh data has invalid hash.");
            }

            yield return null;
        }

        /// <summary>
        /// Drains loadTasks one task at a time. Before running task i, it searches the later tasks
        /// for the same cell, and task i is skipped if one exists, so only the last queued task per
        /// cell runs. Example: the queue delete(3,0), load(3,0), delete(3,0) runs only the final
        /// delete.
        /// </summary>
        private static IEnumerator TryToRunLoadProcess()
        {
            if (!isTaskActive)
            {
                isTaskActive = true;

                for (int i = 0; i < loadTasks.Count; i++)
                {
                    IntIntBool loadTask = loadTasks[i];
                    bool nextFlag = false;
                    for (int j = i + 1; j < loadTasks.Count; j++)
                    {
                        IntIntBool nextLoadTask = loadTasks[j];
                        if (nextLoadTask.intValue01 == loadTask.intValue01 && nextLoadTask.intValue02 == loadTask.intValue02)
                        {
                            nextFlag = true;
                            // Setting j to Count ends the inner scan at the first match.
                            j = loadTasks.Count;
                        }
                    }

                    // Each task finishes, nested bundle loads included, before the next starts,
                    // because both branches yield the nested enumerator directly.
                    if (!nextFlag)
                    {
                        // Main task logic.
                        if (loadTask.boolValue)
                            yield return EmitLocation(loadTask.intValue01, loadTask.intValue02);
                        else
                            yield return DeleteOneLocation(loadTask.intValue01, loadTask.intValue02);
                    }
                }

                // Clearing the list, resetting the flag and starting the unload all happen in the
                // same step after the loop exits, with no yield between. Tasks appended during the
                // loop were already reached through the reread Count.
                loadTasks.Clear();
                isTaskActive = false;
                UnloadUnusedAssets();
            }
            else
            {
                // Another loop already owns the queue, so this instance just ends.
                yield return null;
            }
        }

        /// <summary>
        /// Releases one location's share of each bundle it recorded. A count above one is lowered;
        /// a count of one or less removes the counter and unloads the bundle with Unload(true).
        /// Example: a material bundle shared by three locations goes 3 to 2 to 1, and the third
        /// deletion that reaches it unloads it.
        /// </summary>
        private static IEnumerator DecreaseCounterForLoadedBundles(int u, int v) // Z-RIGHT
        {
            IntInt loc = new IntInt() { value01 = u, value02 = v }; // Z-RIGHT
            if (locationBundles.ContainsKey(loc))
            {
                string[] bundlesNames = locationBundles[loc];

                for (int i = 0; i < bundlesNames.Length; i++)
                {
                    string bundleName = bundlesNames[i];
                    if (bundlesCounts.ContainsKey(bundleName))
                    {
                        if (bundlesCounts[bundleName] <= 1)
                        {
                            bundlesCounts.Remove(bundleName);

                            if (loadedBundles.ContainsKey(bundleName))
                            {
                                // When isActive is false, Deinit has already unloaded all bundles,
                                // so only the dictionary entry is dropped.
                                if (loadedBundles[bundleName] != null && isActive)
                                    loadedBundles[bundleName].Unload(true);

                                loadedBundles.Remove(bundleName);
                            }
                        }
                        else
                        {
                            bundlesCounts[bundleName]--;
                        }
                    }

                    // Releases one bundle per frame; once isActive is cleared, the coroutine ends
                    // here and skips the removal and UI update below.
                    if (isActive)
                        yield return null;
                    else
                        yield break;
                }

                // Removing the entry means a second delete of the same cell releases nothing.
                locationBundles.Remove(loc);
            }

            if (isActive)
                yield return null;
            else
                yield break;

            // Refreshes the bundle count display with the counts after this release.
            UpdateUI();
        }

        /// <summary>
        /// Starts the sweep as a separate coroutine, so the task loop does not wait for it.
        /// </summary>
        private static void UnloadUnusedAssets()
        {
            monobeh.StartCoroutine(UnloadUnusedAssetsProcess());
        }

        private static IEnumerator UnloadUnusedAssetsProcess()
        {
            // Unity's sweep of loaded assets that nothing references any more.
            AsyncOperation unloading = Resources.UnloadUnusedAssets();
            while (!unloading.isDone)
            {
                if (isActive)
                    yield return null;
                else
                    yield break;
            }
        }

        // Additional utils.
        private static bool IsLocationEmited(int u, int v)
        {
            // Linear scan of all 25 slots; a free slot never matches, even if its stale u and v
            // equal the query.
            for (int i = 0; i < emitedLocations.Length; i++)
            {
                IntIntBool location = emitedLocations[i];
                if (location.boolValue && location.intValue01 == u && location.intValue02 == v)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the slot that holds the cell, or boolValue false with index 0 when the cell is
        /// not emitted; callers check the flag before using the index.
        /// </summary>
        private static IntBool GetIndexOfLocation(int u, int v)
        {
            for (int i = 0; i < emitedLocations.Length; i++)
            {
                IntIntBool location = emitedLocations[i];
                if (location.boolValue && location.intValue01 == u && location.intValue02 == v)
                    return new IntBool() { boolValue = true, intValue = i };
            }
            return new IntBool() { boolValue = false, intValue = 0 };
        }

        /// <summary>
        /// Returns the first free slot in index order, or boolValue false when all 25 are in use.
        /// </summary>
        private static IntBool GetFreeIndex()
        {
            for (int i = 0; i < emitedLocations.Length; i++)
            {
                if (!emitedLocations[i].boolValue)
                    return new IntBool() { boolValue = true, intValue = i };
            }
            return new IntBool() { boolValue = false, intValue = 0 };
        }

        /// <summary>
        /// Picks the used slot with the largest squared distance from (u, v). Ties keep the lower
        /// index because the comparison is strict. Example: from (0,0), slots at (2,1) and (-3,0)
        /// give 5 and 9, so the second slot wins. If no used slot is farther than 0, index 0 is
        /// returned.
        /// </summary>
        private static int GetMostFarLocationIndex(int u, int v)
        {
            int far = 0;
            int most = 0;
            for (int i = 0; i < emitedLocations.Length; i++)
            {
                IntIntBool location = emitedLocations[i];
                int deltaU = Mathf.Abs(u - location.intValue01);
                int deltaV = Mathf.Abs(v - location.intValue02);
                // Squared distance orders slots the same way as Euclidean distance and needs no
                // square root.
                int newFar = deltaU * deltaU + deltaV * deltaV;
                if (location.boolValue && (newFar > far))
                {
                    far = newFar;
                    most = i;
                }
            }

            return most;
        }

        /// <summary>
        /// Loads one cell unless it is already emitted. The slot is claimed before LoadLocation
        /// runs, so the cell counts as emitted while it loads. When no slot is free, the farthest
        /// cell is fully deleted first and its slot is reused.
        /// </summary>
        private static IEnumerator EmitLocation(int u, int v)
        {
            if (!IsLocationEmited(u, v))
            {
                IntBool indexData = GetFreeIndex();
                if (!indexData.boolValue)
                {
                    int index = GetMostFarLocationIndex(u, v);
                    // The eviction finishes, bundle release included, before the new cell takes
                    // the slot.
                    yield return DeleteOneLocation(emitedLocations[index].intValue01, emitedLocations[index].intValue02);
                    indexData = new IntBool() { boolValue = true, intValue = index };
                }

                emitedLocations[indexData.intValue] = new IntIntBool() { boolValue = true, intValue01 = u, intValue02 = v };
                // Waits for the whole location load, every mesh entity included, before the UI
                // update below.
                yield return monobeh.StartCoroutine(LoadLocation(u, v));
            }
            else
            {
                if (isActive)
                    yield return null;
                else
                    yield break;
            }

            // Runs after a load and also after a skipped one, unless isActive was cleared first.
            UpdateUI();
        }

        private static void UpdateUI()
        {
            UIController.SetAssetbundlesContent(bundlesCounts);
        }

        /// <summary>
        /// Shows progress as a percentage with one decimal, e.g. progress 0.456 gives "path ...
        /// 45.6"; isFinish replaces the number with Finish.
        /// </summary>
        private static void LoadingMessage(string path, float progress, bool isFinish = false)
        {
            UIController.SetLoadingContent(path + " ... " + (isFinish ? "Finish." : (progress * 100.0f).ToString("#.0")));
        }

        /// <summary>
        /// Builds the cell's bundle name: prefix "loc" at u=3, v=-1 gives locationsFolder/loc_3_-1,
        /// which holds loc_3_-1.xml. A cell absent from the manifest has an invalid hash and loads
        /// nothing, while its slot stays claimed. The location bundle itself is not counted in
        /// bundlesCounts; it is dropped as soon as its structure is built.
        /// </summary>
        private static IEnumerator LoadLocation(int _u, int _v)
        {
            string locationName = locationPrefix + "_" + _u.ToString() + "_" + _v.ToString(); // Z-RIGHT
            string locationRelativePath = locationsFolder + "/" + locationName;

            Hash128 hash = locationsManifest.GetAssetBundleHash(locationRelativePath);
            if (hash.isValid)
            {
                yield return LoadAssetBundle(locationRelativePath, hash, false);

                if (loadedBundles.ContainsKey(locationRelativePath) && loadedBundles[locationRelativePath] != null)
                {
                    AssetBundle locationBundle = loadedBundles[locationRelativePath];
                    // The wait ends the coroutine once isActive is cleared; by then Deinit has
                    // already unloaded the bundle.
                    AssetBundleRequest loader = locationBundle.LoadAssetAsync<TextAsset>(locationName + ".xml");
                    while (!loader.isDone)
                    {
                        if (isActive) 
                            yield return null;
                        else
                            yield break;
                    }

                    TextAsset text = (TextAsset)(loader.asset);
                    if (text != null)
                    {
                        // Started on the host and awaited, so the location bundle stays open until
                        // all geometry from the XML is placed.
                        yield return monobeh.StartCoroutine(LoadLocationsStructure(_u, _v, text));
                    }

                    if (isActive)
                        yield return null;
                    else
                        yield break;

                    // Unload(true) drops the XML text; meshes and materials come from separate
                    // bundles tracked in bundlesCounts.
                    loadedBundles.Remove(locationRelativePath);
                    if (locationBundle != null && isActive)
                    {
                        locationBundle.Unload(true); // World controll.
                    }
                }

                yield return null;
            }
        }


        /// <summary>
        /// Builds one location from its XML: the optional minimap first, then every root child
        /// through RecognizeNode with the root transform as parent. The mesh and material caches
        /// live only for this call, so a link repeated within one location is loaded once. Every
        /// link used is recorded in locationBundles for later release.
        /// </summary>
        private static IEnumerator LoadLocationsStructure(int _u, int _v, TextAsset locationText)
        {
            Dictionary<string, Mesh> loadedMeshes = new Dictionary<string, Mesh>();
            Dictionary<string, Material> loadedMaterials = new Dictionary<string, Material>();

            List<string> locationBundlesNames = new List<string>();

            // YIELD.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(locationText.text);
            yield return null;

            XmlElement root = doc.DocumentElement;
            if (root != null)
            {
                // Get minimap.
                XmlNode minimapNode = root.SelectSingleNode("minimap");
                if (minimapNode != null)
                {
                    XmlAttributeCollection minimapAttributes = minimapNode.Attributes;
                    if (minimapAttributes != null)
                    {
                        XmlNode nameNode = minimapAttributes.GetNamedItem("name");
                        XmlNode linkNode = minimapAttributes.GetNamedItem("link");
                        if (nameNode != null && linkNode != null)
                        {
                            string minimapName = nameNode.Value;
                            string minimapLink = linkNode.Value;
                            yield return monobeh.StartCoroutine(LoadMinimap(_u, _v, minimapName, minimapLink, locationBundlesNames));
                        }
                    }
                }

                XmlNode rootTransformNode = root.SelectSingleNode("transform");
                Matrix4x4 rootTfm = (rootTransformNode != null) ? OWEHelpers.NodeToMatrix(rootTransformNode) : Matrix4x4.identity;

                // Root children named minimap or transform reach RecognizeNode too, which ignores
                // any name other than items and item.
                foreach (XmlNode node in root.ChildNodes)
                {
                    yield return RecognizeNode(_u, _v, node, rootTfm, loadedMeshes, loadedMaterials, locationBundlesNames);
                }
            }

            // End of the function;
            IntInt locPos = new IntInt() { value01 = _u, value02 = _v }; // Z - RIGHT
            // An existing entry for the cell is merged with OWEHelpers.UnionArrays instead of
            // being replaced, which keeps the names recorded earlier.
            if (!locationBundles.ContainsKey(locPos))
            {
                locationBundles.Add(locPos, locationBundlesNames.ToArray());
            }
            else
            {
                locationBundles[locPos] = OWEHelpers.UnionArrays(locationBundles[locPos], locationBundlesNames.ToArray());
            }

            loadedMeshes.Clear();
            loadedMaterials.Clear();
            locationBundlesNames.Clear();

            yield return null;
        }

        /// <summary>
        /// Records the minimap link for release, loads its bundle and adds its texture as a sprite
        /// for the cell. The counter is raised whenever loadedBundles has an entry for the link,
        /// even if the stored bundle is null.
        /// </summary>
        private static IEnumerator LoadMinimap(int _u, int _v, string minimapName, string minimapLink, List<string> locationBundlesNames)
        {
            locationBundlesNames.Add(minimapLink);
            Hash128 minimapHash = locationsManifest.GetAssetBundleHash(minimapLink);
            yield return LoadAssetBundle(minimapLink, minimapHash);

            if (loadedBundles.ContainsKey(minimapLink) && loadedBundles[minimapLink] != null)
            {
                yield return InstantiateMinimap(loadedBundles[minimapLink], minimapLink, minimapName, _u, _v);
            }

            if (loadedBundles.ContainsKey(minimapLink))
                OWEHelpers.IncreaseCounter(bundlesCounts, minimapLink);

            yield return null;
        }

        // Main logic.
        private static IEnumerator RecognizeNode(int _u, int _v, XmlNode node, Matrix4x4 parentTfm, Dictionary<string, Mesh> loadedMeshes,
                                 Dictionary<string, Material> loadedMaterials, List<string> locationBundlesNames)
        {
            // Walks the location XML recursively. An items node passes its parent transform
            // through unchanged. An item node with at least one attribute combines its own
            // transform as parentTfm * local, places its geometry and recurses into its items
            // child with the combined matrix. Other node names are ignored.
            string nodeName = node.Name;

            if (nodeName == "items")
            {
                // Next level.
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    yield return RecognizeNode(_u, _v, childNode, parentTfm, loadedMeshes, loadedMaterials, locationBundlesNames);
                }
            }
            else if (nodeName == "item")
            {
                XmlAttributeCollection nodeAttributes = node.Attributes;
                if (nodeAttributes != null && nodeAttributes.Count > 0)
                {
                    XmlNode tfmNode = node.SelectSingleNode("transform");
                    XmlNode geomNode = node.SelectSingleNode("geometry");
                    XmlNode itemsNode = node.SelectSingleNode("items");

                    Matrix4x4 tfm = (tfmNode != null) ? OWEHelpers.NodeToMatrix(tfmNode) : Matrix4x4.identity;
                    // The parent comes first, so a child is placed in its parent's space. Example:
                    // a parent translation of (10,0,0) and a child translation of (1,0,0) give
                    // (11,0,0).
                    tfm = parentTfm * tfm;

                    XmlAttributeCollection geomAttributes = geomNode?.Attributes;

                    // An item without geometry still passes its transform down to its children.
                    if (geomAttributes != null && geomAttributes.Count > 0)
                    {
                        XmlNode meshNameAttribute = geomAttributes.GetNamedItem("mesh_name");
                        XmlNode meshLinkAttribute = geomAttributes.GetNamedItem("mesh_link");
                        XmlNode materialNameAttribute = geomAttributes.GetNamedItem("material_name");
                        XmlNode materialLinkAttribute = geomAttributes.GetNamedItem("material_link");

                        // All four attributes are required. With any of them missing, the item
                        // places no mesh, but its children are still visited.
                        if (meshNameAttribute != null && meshLinkAttribute != null &&
                            materialNameAttribute != null && materialLinkAttribute != null)
                        {
                            string meshName = meshNameAttribute.Value;
                            string meshLink = meshLinkAttribute.Value;
                            string materialName = materialNameAttribute.Value;
                            string materialLink = materialLinkAttribute.Value;

                            yield return monobeh.StartCoroutine(LoadGeometry(meshName, meshLink, materialName, materialLink,
                                _u, _v, tfm, loadedMeshes, loadedMaterials, locationBundlesNames));
                        }
                    }

                    // Next level.
                    if (itemsNode != null)
                    {
                        foreach (XmlNode childNode in itemsNode.ChildNodes)
                        {
                            yield return RecognizeNode(_u, _v, childNode, tfm, loadedMeshes, loadedMaterials, locationBundlesNames);
                        }
                    }
                }
            }

            yield return null;
        }

        /// <summary>
        /// Loads and places one mesh instance. Texture and shader dependencies of the material are
        /// opened first; an unknown dependency or one with an invalid hash blocks the material and
        /// so the instance. Mesh and material are loaded only when not already cached for this
        /// location, and the entity is created only when both are cached.
        /// </summary>
        private static IEnumerator LoadGeometry(string meshName, string meshLink, string materialName, string materialLink,
                                int _u, int _v, Matrix4x4 tfm, Dictionary<string, Mesh> loadedMeshes,
                                Dictionary<string, Material> loadedMaterials, List<string> locationBundlesNames)
        {
            // Links are recorded before any check, so they are listed for release even when their
            // hashes are invalid.
            locationBundlesNames.Add(meshLink);
            locationBundlesNames.Add(materialLink);
            string[] materialDeps = locationsManifest.GetAllDependencies(materialLink);
            for (int i = 0; i < materialDeps.Length; i++)
                locationBundlesNames.Add(materialDeps[i]);

            Hash128 materialHash = locationsManifest.GetAssetBundleHash(materialLink);
            Hash128 meshHash = locationsManifest.GetAssetBundleHash(meshLink);

            if (materialHash.isValid && meshHash.isValid)
            {
                // Get asset bundles dependecies.
                bool allDepsCorrect = true;
                // Dependencies are examined only when the material is not yet cached for this
                // location.
                if (!loadedMaterials.ContainsKey(materialLink))
                {
                    for (int i = 0; i < materialDeps.Length; i++)
                    {
                        string dep = materialDeps[i];
                        AssetType depType = OWEHelpers.GetAssetTypeFromLink(dep);

                        // Dependency types other than Unknown, Texture and Shader fall through
                        // with no action.
                        switch (depType)
                        {
                            case AssetType.Unknown:
                                OWEHelpers.Log("Dep " + dep + " for the material " + materialLink + " is unknown type.");
                                allDepsCorrect = false;
                                break;
                            case AssetType.Texture:
                            case AssetType.Shader:
                                if (!loadedBundles.ContainsKey(dep))
                                {
                                    Hash128 depHash = locationsManifest.GetAssetBundleHash(dep);
                                    if (depHash.isValid)
                                    {
                                        yield return LoadAssetBundle(dep, depHash, false);
                                    }
                                    else
                                    {
                                        OWEHelpers.Log("Asset " + dep + " has invalid hash. Skip it.");
                                        allDepsCorrect = false;
                                    }
                                }
                                break;
                        }
                    }
                }

                // Load Asset bundle and material.
                if (allDepsCorrect && !loadedMaterials.ContainsKey(materialLink))
                {
                    yield return LoadAssetBundle(materialLink, materialHash, false);
                    if (loadedBundles.ContainsKey(materialLink) && loadedBundles[materialLink] != null)
                    {
                        yield return LoadAssetFromBundle(loadedBundles[materialLink], materialLink, materialName,
                            AssetType.Material, loadedMeshes, loadedMaterials);
                    }
                    else
                    {
                        OWEHelpers.Log("Bundle " + materialLink + " did not loaded.");
                    }
                }

                // Load asset bundle and mesh.
                if (!loadedMeshes.ContainsKey(meshLink))
                {
                    yield return LoadAssetBundle(meshLink, meshHash, false);
                    if (loadedBundles.ContainsKey(meshLink) && loadedBundles[meshLink] != null)
                    {
                        yield return LoadAssetFromBundle(loadedBundles[meshLink], meshLink, meshName, AssetType.Mesh,
                            loadedMeshes, loadedMaterials);
                    }
                    else
                    {
                        OWEHelpers.Log("Bundle " + meshLink + " did not loaded.");
                    }
                }

                // Instance mesh and material.
                if (loadedMaterials.ContainsKey(materialLink) && loadedMeshes.ContainsKey(meshLink))
                {
                    // Only the translation and a uniform scale are taken from tfm; InstantiateMesh
                    // writes no rotation.
                    Vector3 position = OWEHelpers.TfmToPosition(tfm);
                    Vector3 scale = OWEHelpers.TfmToScale(tfm);

                    InstantiateMesh(_u, _v, position, scale, loadedMeshes[meshLink], loadedMaterials[materialLink]);
                }
            }

            // Update counter.
            if (loadedBundles.ContainsKey(meshLink))
                OWEHelpers.IncreaseCounter(bundlesCounts, meshLink);
            if (loadedBundles.ContainsKey(materialLink))
                OWEHelpers.IncreaseCounter(bundlesCounts, materialLink);
            // Each dependency gets one increment per call, alongside the one name entry added for
            // it at the top, provided its bundle is in loadedBundles.
            for (int i = 0; i < materialDeps.Length; i++)
            {
                if (loadedBundles.ContainsKey(materialDeps[i]))
                    OWEHelpers.IncreaseCounter(bundlesCounts, materialDeps[i]);
            }
            yield return null;
        }

        /// <summary>
        /// Opens a bundle once per link and stores it in loadedBundles; if the link is already
        /// present, it returns after one frame. It waits for Caching.ready, then either downloads
        /// with UnityWebRequest or loads a local file. Downloads are keyed by hash for caching
        /// unless ignoreCache or forceIgnoreCache is set. Failures are only logged, and callers
        /// detect them through a missing or null entry.
        /// </summary>
        private static IEnumerator LoadAssetBundle(string link, Hash128 hash, bool forceIgnoreCache = false)
        {
            if (!loadedBundles.ContainsKey(link))
            {
                // The wait also ends early once Deinit clears isActive.
                while (!Caching.ready)
                {
                    if (!isActive) { yield break; }
                    yield return null;
                }

                if (useWeb) // WEB mode.
                {
                    // The hashed request lets Unity's cache serve a bundle already downloaded
                    // under the same hash; CRC 0 skips the CRC check.
                    using (UnityWebRequest request = ((ignoreCache || forceIgnoreCache) ?
                           UnityWebRequestAssetBundle.GetAssetBundle(bundleRootPath + link) :
                           UnityWebRequestAssetBundle.GetAssetBundle(bundleRootPath + link, hash, 0)))
                    {
                        UnityWebRequestAsyncOperation operation = request.SendWebRequest();
                        while (!operation.isDone)
                        {
                            LoadingMessage(link, operation.progress);
                            if (isActive) { yield return null; }
                            else { yield break; }
                        }

                        if (request.isHttpError || request.isNetworkError)
                        {
                            OWEHelpers.Log("Load bundle " + link + " error: " + request.error + " (" + request.responseCode.ToString() + ").");
                        }

                        LoadingMessage(link, 1.0f, true);
                        // Rechecked because another coroutine may have stored the same link while
                        // this request was in flight, and Add would throw on a duplicate key.
                        if (!loadedBundles.ContainsKey(link))
                        {
                            AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(request);
                            loadedBundles.Add(link, bundle);
                        }
                    }
                }
                else // SIMPLE mode.
                {
                    // File mode ignores the hash and both cache flags.
                    AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(bundleRootPath + link);

                    while (!request.isDone)
                    {
                        LoadingMessage(link, request.progress);
                        if (!isActive) { yield break; }
                        yield return null;
                    }

                    LoadingMessage(link, 1.0f, true);
                    AssetBundle bundle = request.assetBundle;
                    if (bundle == null)
                    {
                        OWEHelpers.Log("Fail to load asset bundle from the path: " + bundleRootPath + link);
                    }
                    else
                    {
                        if (!loadedBundles.ContainsKey(link))
                        {
                            loadedBundles.Add(link, bundle);
                        }
                    }
                }
            }

            yield return null;
        }

        /// <summary>
        /// Loads a named asset without a type filter and caches it under the bundle link, if it has
        /// the expected type and the link is not cached yet. An asset of the wrong type is logged
        /// and nothing is cached.
        /// </summary>
        private static IEnumerator LoadAssetFromBundle(AssetBundle bundle, string link,
                                                       string name, AssetType type,
                                                       Dictionary<string, Mesh> loadedMeshes,
                                                       Dictionary<string, Material> loadedMaterial)
        {
            if (bundle != null)
            {
                AssetBundleRequest loader = bundle.LoadAssetAsync(name);
                while (!loader.isDone)
                {
                    if (isActive) { yield return null; }
                    else { yield break; }
                }

                if (type == AssetType.Mesh)
                {
                    if (!loadedMeshes.ContainsKey(link))
                    {
                        Mesh mesh = loader.asset as Mesh;
                        if (mesh != null)
                            loadedMeshes.Add(link, mesh);
                        else
                            OWEHelpers.Log(link + " does not contains mesh data.");
                    }
                }
                else if (type == AssetType.Material)
                {
                    if (!loadedMaterial.ContainsKey(link))
                    {
                        Material material = loader.asset as Material;
                        if (material != null)
                            loadedMaterial.Add(link, material);
                        else
                            OWEHelpers.Log(link + " does not contains material data.");
                    }
                }
            }

            yield return null;
        }

        /// <summary>
        /// Loads the named texture and registers a sprite for the cell that covers the whole
        /// texture, with its pivot at the center.
        /// </summary>
        private static IEnumerator InstantiateMinimap(AssetBundle minimapBundle, string minimapLink,
                                                      string minimapName, int _u, int _v)
        {
            AssetBundleRequest minimapLoad = minimapBundle.LoadAssetAsync(minimapName);
            while (!minimapLoad.isDone)
            {
                if (isActive) { yield return null; }
                else { yield break; }
            }

            Texture2D texture = minimapLoad.asset as Texture2D;
            if (texture != null)
            {
                UIMinimapController.AddLocationMinimap(Sprite.Create(texture,
                    new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)), _u, _v);
            }
            else
            {
                OWEHelpers.Log("Texture from " + minimapLink + " is null.");
            }

            yield return null;
        }

        /// <summary>
        /// Creates one static mesh entity from the shared archetype. RenderMesh and
        /// LocationPositionComponent are shared components, so entities with the same mesh,
        /// material and cell group together, and DeleteOneLocation can filter by cell. Scale uses
        /// only _scale.x, e.g. (2,3,2) becomes a uniform 2.
        /// </summary>
        private static void InstantiateMesh(int _u, int _v, Vector3 _position, Vector3 _scale, Mesh _mesh, Material _material)
        {
            Entity obj = manager.CreateEntity(staticMeshType);
            Translation position = new Translation()
            {
                Value = new float3(_position.x, _position.y, _position.z)
            };
            Scale scale = new Scale()
            {
                Value = _scale.x
            };
            LocationPositionComponent positionVal = new LocationPositionComponent()
            {
                u = _u, // Z-RIGHT
                v = _v // Z-RIGHT
            };

            RenderMesh renderMesh = new RenderMesh();
            renderMesh.mesh = _mesh;
            renderMesh.material = _material;
            // Every instance casts and receives shadows.
            renderMesh.castShadows = ShadowCastingMode.On;
            renderMesh.receiveShadows = true;

            manager.SetSharedComponentData(obj, renderMesh);
            manager.SetComponentData(obj, position);
            manager.SetComponentData(obj, scale);
            manager.SetSharedComponentData(obj, positionVal);
        }
    }
}

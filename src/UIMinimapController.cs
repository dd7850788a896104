/*
 * Builds a minimap from one UI Image per location under a root RectTransform and scrolls that root
 * opposite to the player. Init switches the controller on only when a root is given. While it is
 * inactive, UpdateMinimap, AddLocationMinimap and DeleteLocationMinimap do nothing. Segments are
 * keyed by their u,v pair, added once, and destroyed one by one or all together by Deinit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace OpenWorldExplorer
{
    public static class UIMinimapController
    {
        private static bool isActive;
        private static MonoBehaviour monobeh;
        
        private static int zoneSize;
        private static Color mapColor;
        private static RectTransform minimapRoot;
        private static int minimapLocationSize;
        private static float locationToMinimapCoefficient;

        private static Dictionary<IntInt, RectTransform> minimapSegments;

        public static void Init(MonoBehaviour _monobeh, RectTransform _minimapRoot, 
            int _minimapSize, int _minimapLocationSize, float _locationSize, Color _mapColor)
        {
            if (_minimapRoot != null)
            {
                monobeh = _monobeh;
                minimapSegments = new Dictionary<IntInt, RectTransform>();

                minimapRoot = _minimapRoot;

                zoneSize = _minimapSize;
                minimapLocationSize = _minimapLocationSize;
                mapColor = _mapColor;

                // Converts world units to minimap pixels. With a minimap location size of 64 and a
                // location size of 256, the coefficient is 0.25. The division is done in float
                // because _locationSize is a float.
                locationToMinimapCoefficient = minimapLocationSize / _locationSize;

                isActive = true;
            } 
            else
            {
                isActive = false;
            }
        }

        public static void Deinit()
        {
            isActive = false;
            // The dictionary is null when Init never received a root. Images destroyed elsewhere
            // compare equal to null in Unity and are skipped.
            if (minimapSegments != null)
            {
                foreach (IntInt value in minimapSegments.Keys)
                {
                    if (minimapSegments[value] != null)
                    {
                        Object.Destroy(minimapSegments[value].gameObject);
                    }
                }
                minimapSegments.Clear();
            }
        }

        public static void UpdateMinimap(Vector2 playerPosition)
        {
            if (isActive)
            {
                // Moving the root by the negated, scaled position puts the player's map point at
                // the root's anchor. For example, player (100, -40) with coefficient 0.25 gives
                // (-25, 10).
                minimapRoot.anchoredPosition = new Vector2(
                    -playerPosition.x * locationToMinimapCoefficient,
                    -playerPosition.y * locationToMinimapCoefficient);
            }
        }

        public static void AddLocationMinimap(Sprite locSprite, int u, int v)
        {
            IntInt key = new IntInt() { value01 = u, value02 = v };
            // isActive is checked first, so the dictionary, which Init leaves unset when inactive,
            // is not touched. A repeated u,v pair is ignored.
            if (isActive && !minimapSegments.ContainsKey(key))
            {
                GameObject newImageGameObject = new GameObject();
                newImageGameObject.transform.SetParent(minimapRoot, false);

                Image newImage = newImageGameObject.AddComponent<Image>();
                RectTransform newImageRectTransform = newImageGameObject.GetComponent<RectTransform>();

                minimapSegments.Add(key, newImageRectTransform);

                newImage.sprite = locSprite;
                newImage.color = mapColor;

                newImageRectTransform.sizeDelta = new Vector2(minimapLocationSize, minimapLocationSize);
                // Segments tile edge to edge. For example, u=2 and v=-1 with size 64 place the
                // image at (128, -64).
                newImageRectTransform.anchoredPosition = new Vector2(u * minimapLocationSize, v * minimapLocationSize);
            }
        }

        public static void DeleteLocationMinimap(int u, int v)
        {
            if (isActive)
            {
                IntInt key = new IntInt() { value01 = u, value02 = v };
                if (minimapSegments.ContainsKey(key))
                {
                    Object.Destroy(minimapSegments[key].gameObject);
                    minimapSegments.Remove(key);
                }
            }
        }
    }
}

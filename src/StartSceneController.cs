/*
 * Runs the start scene. On entry it fades a black overlay out and clears every entity from the
 * active ECS world. Public LoadScene and Exit start coroutine chains in which the fade-in finishes
 * before the load or quit step begins.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Unity.Entities;
using Unity.Collections;

namespace OpenWorldExplorer
{
    public class StartSceneController : MonoBehaviour
    {
        public Image fadeScreen;
        public float fadeSpeed;
        public RectTransform exitButtonZone;

        void Start()
        {
            // The parameterless Init only recreates the text registry and leaves the stored game
            // controller as it was.
            UIController.Init();
            StartCoroutine(UnfadeScreen());

            // cleaning world from entities
            var entityManager = World.Active.EntityManager;
            // The ECS world outlives scene loads, so entities from a previous scene would
            // otherwise remain. The array is disposed right away to release its persistent
            // allocation.
            var clearEntityArray = entityManager.GetAllEntities(Allocator.Persistent);
            entityManager.DestroyEntity(clearEntityArray);
            clearEntityArray.Dispose();
        }

        public void LoadScene(int index)
        {
            StartCoroutine(LoadSceneProcess(index));
        }

        private IEnumerator LoadSceneProcess(int index)
        {
            yield return StartCoroutine(FadeScreen());
            yield return StartCoroutine(LoadSceneAsync(index));
        }
        
        private IEnumerator LoadSceneAsync(int index)
        {
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(index);
            while (!asyncLoad.isDone)
            {
                yield return null;
            }
            yield return null;
        }
        
        private IEnumerator UnfadeScreen()
        {     
            // Alpha drops by fadeSpeed per second. For example, a fadeSpeed of 2 takes about half
            // a second to go from 1 to 0, and the last step may overshoot below zero.
            while (fadeScreen.color.a > 0.0f)
            {
                float colorAlpha = fadeScreen.color.a;

                colorAlpha -= fadeSpeed * Time.deltaTime;
                fadeScreen.color = new Color(0.0f, 0.0f, 0.0f, colorAlpha);

                yield return null;
            }
            // Once transparent, the overlay stops catching clicks. FadeScreen turns this back on
            // so input is blocked while it fades in.
            fadeScreen.raycastTarget = false;
        }

        private IEnumerator FadeScreen()
        {
            fadeScreen.raycastTarget = true;

            while (fadeScreen.color.a < 1.0f)
            {
                float colorAlpha = fadeScreen.color.a;

                colorAlpha += fadeSpeed * Time.deltaTime;
                fadeScreen.color = new Color(0.0f, 0.0f, 0.0f, colorAlpha);

                yield return null;
            }
            yield return null;
        }

        public void Exit()
        {
            StartCoroutine(ExitProcess());
        }

        private IEnumerator ExitProcess()
        {
            yield return StartCoroutine(FadeScreen());
            yield return new WaitForSeconds(0.5f);
            Application.Quit();
            Process.GetCurrentProcess().Kill();
            yield return null;
        }
    }
}

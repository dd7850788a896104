/*
 * On Start, registers the Text on the same GameObject with UIController under its token and clears
 * the text it shows; an empty token is only logged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace OpenWorldExplorer
{
    public class UI_ElementTextInitializer : MonoBehaviour
    {
        public string token;

        void Start()
        {
            if (token.Length > 0)
            {
                Text text = GetComponent<Text>();
                UIController.InitTextElement(token, text);
                text.text = "";
            }
            else
            {
                OWEHelpers.Log("Can't initialize text element with empty token");
            }
        }
    }
}

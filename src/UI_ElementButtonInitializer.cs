/*
 * On Start, registers the Button on the same GameObject with UIController under its inspector-set
 * token, and logs instead when the token is empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace OpenWorldExplorer
{
    public class UI_ElementButtonInitializer : MonoBehaviour
    {
        public string token;

        private void Start()
        {
            if (token.Length > 0)
            {
                Button button = GetComponent<Button>();
                UIController.InitButton(token, button);
            }
            else
            {
                OWEHelpers.Log("Button " + this.gameObject.name + " has empty token");
            }
        }
    }
}

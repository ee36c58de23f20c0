/*
 * Holds inspector references to a TextMeshPro input field and a button; it has no behaviour of its
 * own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Reptile
{
    public class PlayerLogInputThing : MonoBehaviour
    {
        public TMP_InputField txtInput;

        public Button button;
    }
}

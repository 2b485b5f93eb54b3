/*
 * Stand-in for TextMeshPro (TMPro): text components that hold their text; nothing is drawn.
 */
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text { get; set; } = string.Empty;
        public bool richText { get; set; } = true;
    }

    public class TMP_InputField : Behaviour
    {
        public string text { get; set; } = string.Empty;
        /// <summary>
        /// Focus has no meaning here: there is no keyboard, and the host types into the field.
        /// </summary>
        public void ActivateInputField()
        {
        }
    }
}

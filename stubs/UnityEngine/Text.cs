// A plain stand-in for the Unity engine (not Unity): a UI text, which the renderer's stand-in
// draws as one console line, NAME: TEXT, whenever the text changes.
using System;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        private string shown;

        public string text
        {
            get { return shown; }
            set
            {
                if (value != shown)
                {
                    Console.WriteLine(gameObject.name + ": " + value);
                }
                shown = value;
            }
        }
    }
}

/*
 * Plain stand-in for TextMeshPro: a text component that only holds its text and wrapping mode.
 */
using System;
using UnityEngine;

namespace TMPro
{
    public enum TextWrappingModes { NoWrap, Normal }

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;

        public TMP_Text(IntPtr ptr) : base(ptr) { }
    }
}

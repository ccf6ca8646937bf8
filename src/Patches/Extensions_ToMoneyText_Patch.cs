/*
 * Rewrites the game's dollar money strings into the configured currency. TargetMethods hooks every
 * public static ToMoneyText or ToMoneyTextRelative overload of Extensions that returns a string
 * and takes a float first. The Postfix runs Convert on the result and on the text of any TMP_Text
 * argument, and the price tag patches reuse Convert.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using TMPro;

namespace CurrencyChanger2.Patches
{
    [HarmonyPatch]
    public static class Extensions_ToMoneyText_Patch
    {
        public static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (MethodInfo method in typeof(Extensions).GetMethods(BindingFlags.Static | BindingFlags.Public))
            {
                if ((method.Name == "ToMoneyText" || method.Name == "ToMoneyTextRelative")
                    && method.ReturnType == typeof(string)
                    && method.GetParameters().Length > 0
                    && method.GetParameters()[0].ParameterType == typeof(float))
                {
                    yield return method;
                }
            }
        }

        public static void Postfix(ref string __result, float money, object[] __args)
        {
            __result = Convert(__result);

            TMP_Text? replacement = null;
            if (__args != null)
            {
                foreach (var arg in __args)
                {
                    // When there are several text arguments, the last one wins. The null test also
                    // drops destroyed Unity objects.
                    if (arg is TMP_Text text && text != null) replacement = text;
                }
            }
            if (replacement != null) replacement.text = Convert(replacement.text);
        }

        public static bool IsGameFormat(string text)
        {
            return !string.IsNullOrEmpty(text) && text.Contains("$");
        }

        public static string Convert(string text)
        {
            // Only text containing $ is changed, so text already converted with a prefix that
            // lacks $ passes through untouched.
            if (!IsGameFormat(text)) return text;

            string prefix = Plugin.CurrencyPrefix.Value;
            string suffix = Plugin.CurrencySuffix.Value;
            string decimalSeparator = Plugin.CurrencyDecimalSeperator.Value;
            StringBuilder result = new StringBuilder(text.Length + 8);

            // Rich-text tags are copied unchanged.
            bool insideTag = false;
            // Only the first period outside tags becomes the separator, and later periods stay as
            // they are.
            bool decimalSeparatorWritten = false;
            int openSizeTags = 0;
            StringBuilder currentTag = new StringBuilder();

            foreach (char character in text)
            {
                // A < opens a tag even inside another one and restarts the tag record.
                if (character == '<') { insideTag = true; currentTag.Clear(); }
                if (insideTag)
                {
                    result.Append(character);
                    currentTag.Append(character);
                    if (character == '>')
                    {
                        insideTag = false;
                        string tag = currentTag.ToString();
                        if (tag.StartsWith("<size=")) openSizeTags++;
                        else if (tag == "</size>" && openSizeTags > 0) openSizeTags--;
                    }
                    continue;
                }

                if (character == '$') result.Append(prefix);
                else if (character == '.' && !decimalSeparatorWritten)
                {
                    result.Append(decimalSeparator);
                    decimalSeparatorWritten = true;
                }
                else result.Append(character);
            }

            // Close unfinished size tags so the suffix is drawn at normal size.
            if (suffix.Length > 0)
            {
                // For example, '$12.<size=70%>50' with an empty prefix, separator ',' and suffix
                // '€' becomes '12,<size=70%>50</size>€'. With an empty suffix, no closing tag is
                // added.
                for (int i = 0; i < openSizeTags; i++) result.Append("</size>");
            }
            result.Append(suffix);
            return result.ToString();
        }
    }
}

/*
 * Picks a display name for a WPF Typeface from its FaceNames dictionary, which maps languages to
 * localized names. It tries the current UI culture first, then "en-us", then whichever entry the
 * dictionary enumerates first.
 */
using ImmerseLib.Model;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Media;

namespace ChooseFontDialog
{
    public static class TypefaceExtensions
    {
        /// <summary>
        /// Gets the name of the typeface.
        /// </summary>
        /// <param name="typeface">The typeface.</param>
        /// <returns>The typeface's name.</returns>
        public static string Name(this Typeface typeface)
        {
            // A null typeface, or one with no face names, yields null rather than throwing.
            if (typeface == null)
            {
                return null;
            }
            IDictionary<XmlLanguage, string> faceNames = typeface.FaceNames;
            if (faceNames.Count == 0)
            {
                return null;
            }
            string name = null;
            if (!faceNames.TryGetValue(XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag), out name))
            {
                if (!faceNames.TryGetValue(XmlLanguage.GetLanguage("en-us"), out name))
                {
                    // As a last resort, take the first enumerated entry and stop.
                    foreach (KeyValuePair<XmlLanguage, string> pair in faceNames)
                    {
                        name = pair.Value;
                        break;
                    }
                }
            }
            return name;
        }
    }
}

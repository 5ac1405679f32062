using System;
using System.Windows;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Text;
using System.Reflection;
using ImmerseLib.Model;
using ImmerseLib.ViewModel;

namespace ImmerseLib.Util
{
    public class Utils
    {
        // Regex for unicode unescaping (converts "\u65?" into 'A')
        private static Regex unicodeDecimal = new Regex(@"\\u([0-9]+)\??", RegexOptions.Compiled);

        // Regex that separates words
        public static Regex WordSeparatorRegex = new Regex(@"-[^\w]+|^'[^\w]+|[^\w]+'[^\w]+|[^\w]+-[^\w]+|[^\w]+'$|[^\w]+-$|^-$|^'$|[^\w'-]", RegexOptions.Compiled);

        /// <summary>
        /// A property that specifies if the application is running in the WPF Designer.
        /// </summary>
        public static bool IsInDesignMode
        {
            get
            {
                // Reads the default of the designer property as registered for DependencyObject.
                // Design tools set that default to true; in a running application it stays false.
                return (bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty
                    .GetMetadata(typeof(DependencyObject)).DefaultValue;
            }
        }

        /// <summary>
        /// A property that returns the current assembly.
        /// </summary>
        public static Assembly ApplicationAssembly
        {
            // The entry assembly is the starting executable, not this library, so VersionString
            // reports the application's version.
            get { return Assembly.GetEntryAssembly(); }
        }

        public static string VersionString
        {
            get
            {
                var v = ApplicationAssembly.GetName().Version;
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}.{2} (r{3})", v.Major, v.Minor, v.Build, v.Revision);
            }
        }
        /// <summary>
        /// Checks whether the byte array contains UTF8 data by validating UTF8 sequences.
        /// </summary>
        /// <param name="bytes">The bytes to check.</param>
        /// <returns><c>true</c> if UTF8; otherwise, <c>false</c>.</returns>
        public static bool IsUTF8(byte[] bytes)
        {
            // Steps through whole sequences and returns false at the first byte that starts no
            // valid one. An empty array gives true. Single bytes are accepted only for tab, LF, CR
            // and 0x20 to 0x7E, so NUL or other control bytes count as not UTF-8 here.
            int i = 0;
            while (i < bytes.Length)
            {
                // 1 ASCII character
                if (
                    bytes[i] == 0x09 ||
                    bytes[i] == 0x0A ||
                    bytes[i] == 0x0D ||
                    (0x20 <= bytes[i] && bytes[i] <= 0x7E)
                   )
                {
                    ++i;
                }
                // 2 byte sequence
                else if (
                    i + 1 < bytes.Length &&
                    (0xC2 <= bytes[i] && bytes[i] <= 0xDF) &&
                    (0x80 <= bytes[i + 1] && bytes[i + 1] <= 0xBF)
                        )
                {
                    // Leads C2 to DF exclude the overlong leads C0 and C1. For example, é as C3 A9
                    // passes, while the lone Latin-1 byte E9 fails, because it needs two
                    // continuation bytes.
                    i += 2;
                }
                else if (
                    i + 2 < bytes.Length && (
                    (bytes[i] == 0xE0 && (0xA0 <= bytes[i + 1] && bytes[i + 1] <= 0xBF) && (0x80 <= bytes[i + 2] && bytes[i + 2] <= 0xBF)) ||
                    (((0xE1 <= bytes[i] && bytes[i] <= 0xEC) || bytes[i] == 0xEE || bytes[i] == 0xEF) &&
                     (0x80 <= bytes[i + 1] && bytes[i + 1] <= 0xBF) && (0x80 <= bytes[i + 2] && bytes[i + 2] <= 0xBF)) ||
                    (bytes[i] == 0xED && (0x80 <= bytes[i + 1] && bytes[i + 1] <= 0x9F) && (0x80 <= bytes[i + 2] && bytes[i + 2] <= 0xBF)))
                        )
                {
                    // After E0 the second byte must be A0 to BF, which rejects overlong forms.
                    // After ED it must be 80 to 9F, which rejects encoded surrogates.
                    i += 3;
                }
                // 4 byte sequence
                else if (
                    i + 3 < bytes.Length && (
                    (bytes[i] == 0xF0 && (0x90 <= bytes[i + 1] && bytes[i + 1] <= 0xBF) && (0x80 <= bytes[i + 2] && bytes[i + 2] <= 0xBF) && (0x80 <= bytes[i + 3] && bytes[i + 3] <= 0xBF)) ||
                    ((0xF1 <= bytes[i] && bytes[i] <= 0xF3) && (0x80 <= bytes[i + 1] && bytes[i + 1] <= 0xBF) && (0x80 <= bytes[i + 2] && bytes[i + 2] <= 0xBF) && (0x80 <= bytes[i + 3] && bytes[i + 3] <= 0xBF)) ||
                    (bytes[i] == 0xF4 && (0x80 <= bytes[i + 1] && bytes[i + 1] <= 0x8F) && (0x80 <= bytes[i + 2] && bytes[i + 2] <= 0xBF) && (0x80 <= bytes[i + 3] && bytes[i + 3] <= 0xBF)))
                        )
                {
                    // F0 needs 90 to BF next, which rejects overlong forms, and F4 needs 80 to 8F,
                    // which caps code points at U+10FFFF.
                    i += 4;
                }
                else
                {
                    // This includes a valid lead byte whose sequence is cut off by the end of the
                    // array.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Displays a fatal error message that exits the program.
        /// </summary>
        /// <param name="message">The message to show.</param>
        public static void UserMessage_Fatal(string message)
        {
            string text = "Something has gone wrong that ImmersEd can't fix and the editor will now close.\n\n If this "
                    + "persists then you should try re-installing.\n\n" + message;
            string caption = "Error";
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Error;
            // Show blocks until the box is closed, so the shutdown request comes only after the
            // user dismisses it; a running WPF Application.Current is required.
            MessageBox.Show(text, caption, button, icon);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Displays an error message.
        /// </summary>
        /// <param name="message">The message to show.</param>
        public static void UserMessage_Error(string message)
        {
            // Logged before showing, because Show blocks until the user closes the box.
            ImmerseLib.Util.Logger.Log(LogLevel.Error, "Showing error message " + message);
            string text = "There seems to have been a problem:\n\n" + message;
            string caption = "Error";
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Error;
            MessageBox.Show(text, caption, button, icon);
        }

        /// <summary>
        /// Displays an information message.
        /// </summary>
        /// <param name="message">The message to show.</param>
        public static void UserMessage_Info(string message)
        {
            ImmerseLib.Util.Logger.Log(LogLevel.Info, "Showing info message " + message);
            string text = "Just so you know...\n\n" + message;
            string caption = "Info";
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Information;
            MessageBox.Show(text, caption, button, icon);
        }

        /// <summary>
        /// Converts input string into a unicode unescaped string (converts "\u65?" into 'A').
        /// </summary>
        /// <param name="s">The string to convert.</param>
        /// <returns>The unescaped string.</returns>
        public static String getUnicodeUnescapedString(String s)
        {
            return unicodeDecimal.Replace(s, match => ((char)int.Parse(match.Groups[1].Value)).ToString());
        }
        /// <summary>
        /// Converts input string into an unicode char, I.E. A RTF unicode character "\u65?" into the character 'A'
        /// </summary>
        /// <param name="s">The string to convert.</param>
        /// <returns>The new character.</returns>
        public static String getUnicodeUnescapedChar(String s)
        {
            int c = s.EndsWith("?") ? s.Length - 3 : s.Length - 2;
            return char.ConvertFromUtf32(int.Parse(s.Substring(2, c)));
        }
        /// <summary>
        /// Converts an input string into a unicode escaped string (i.e. 'A' -> "\u65").
        /// </summary>
        /// <param name="s">The string to convert.</param>
        /// <returns>The escaped string.</returns>
        public static String getUnicodeEscapedString(String s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                {
                    if (c <= 0x7f)
                        sb.Append(c);
                    else
                        sb.Append("\\u" + Convert.ToUInt32(c) + "?");
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Serialize the specified object to a string.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <returns>The serialized object as a string.</returns>
        public static String serializeToString(object obj)
        {
            // The object's type must be serializable, otherwise BinaryFormatter throws. The Base64
            // output keeps the binary data as printable text.
            MemoryStream stream = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(stream, obj);
            return Convert.ToBase64String(stream.ToArray());
        }
        /// <summary>
        /// Deserialize a string to an object.
        /// </summary>
        /// <param name="str">The string to deserialize.</param>
        /// <returns>The deserialized object.</returns>
        public static object deserializeFromString(String str)
        {
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            byte[] bytes = Convert.FromBase64String(str);
            stream.Write(bytes, 0, bytes.Length);
            // Write leaves the position at the end and Deserialize reads from the current
            // position, so the stream is rewound first. Invalid Base64 has already thrown
            // FormatException at FromBase64String.
            stream.Seek(0, SeekOrigin.Begin);
            return bf.Deserialize(stream);

        }


        #region HSL-Color-Functions

        /// <summary>
        /// Rotates the hue half a turn and wraps values above 1, so 0.7 becomes 1.2 and then 0.2.
        /// It then finds a lightness whose brightness differs by 0.4 from the rotated colour at the
        /// original lightness.
        /// </summary>
        public static Color getComplementaryColor(Color inputColor)
        {
            double h;
            double s;
            double l;
            RGBtoHSL(inputColor, out h, out s, out l);
            h += 0.5; //Rotate 180° on color circle
            if (h > 1)
                h--;

            return alterLuminance(0.4, h, s, l);
        }

        public static Color getLuminanceContrastColor(double targetDiff, Color inputColor) {
            double h;
            double s;
            double l;
            RGBtoHSL(inputColor, out h, out s, out l);
            return alterLuminance(targetDiff, h, s, l);
        }

        /// <summary>
        /// Perceived brightness from 0 to 1: the square root of weighted squared channels. The
        /// weights sum to 1, so white gives 1 and black gives 0.
        /// </summary>
        private static double Brightness(Color c) { 
            return Math.Sqrt(c.R * c.R * .241 + c.G * c.G * .691 + c.B * c.B * .068) / 255; 
        } 


        /// <summary>
        /// Aims darker when the source brightness is above 0.5 and lighter otherwise, clamped to 0
        /// to 1. For source 0.8 and a difference of 0.4 the target is 0.4. It then bisects
        /// lightness between the original l and the extreme, on the assumption that brightness
        /// grows with lightness at fixed hue and saturation.
        /// </summary>
        private static Color alterLuminance(double targetDiff, double h, double s, double l) {
            double sourceBrightness = Brightness(HSLtoColor(h, s, l));

            double targetBrightness = sourceBrightness > 0.5 ? sourceBrightness - targetDiff : sourceBrightness + targetDiff;
            targetBrightness = targetBrightness > 1 ? 1 : targetBrightness;
            targetBrightness = targetBrightness < 0 ? 0 : targetBrightness;

            // The search starts at the extreme: lightness 0 when darkening and 1 when lightening.
            double tempLum = sourceBrightness > targetBrightness ? 0 : 1;
            Color resultColor = HSLtoColor(h, s, tempLum);

            double resultBr = Brightness(resultColor);
            double precision = 0.01; //1% should be precise enough, don't use lower values, else it may cause an endless loop

            double maxL = sourceBrightness > targetBrightness ? l : 1; //upper bound for lightness
            double minL = sourceBrightness > targetBrightness ? 0 : l; //lower bound for lightness
            // Each pass moves tempLum halfway toward the bound on the target's side and narrows
            // the other bound to it.
            while (Math.Abs(targetBrightness - resultBr) > precision) {
                if (resultBr > targetBrightness) {
                    maxL = tempLum;
                    tempLum = (tempLum + minL) * 0.5;
                } else {
                    minL = tempLum;
                    tempLum = (tempLum + maxL) * 0.5;
                }
                resultColor = HSLtoColor(h, s, tempLum);
                resultBr = Brightness(resultColor);
            }
            return resultColor;
        }

        /// <summary>
        /// Opaque overload: alpha 1 becomes 255.
        /// </summary>
        public static Color HSLtoColor(double h, double s, double l) {
            return HSLtoColor(h, s, l, 1);
        }

        /// <summary>
        /// Converts a color from HSL space to RGB space
        /// </summary>
        /// <param name="h">The hue of the color (range [0f, 1f])</param>
        /// <param name="s">The saturation of the color (range [0f, 1f])</param>
        /// <param name="l">The luminance of the color (range [0f, 1f])</param>
        /// <param name="a">The transparency of the color (range [0f, 1f])</param>
        /// <returns></returns>
        public static Color HSLtoColor(double h, double s, double l, double a) {
            double v;
            double r, g, b;

            r = l;   // default to gray
            g = l;
            b = l;
            // v is the largest channel and m, computed below as 2l minus v, is the smallest. For h
            // 0, s 1 and l 0.5, v is 1 and m is 0, sextant 0 has fraction 0, and the result is
            // pure red (255, 0, 0).
            v = (l <= 0.5) ? (l * (1.0 + s)) : (l + s - l * s);
            // With l 0, v is 0 and the colour stays black.
            if (v > 0) {
                double m;
                double sv;
                int sextant;
                double fract, vsf, mid1, mid2;

                m = l + l - v;
                sv = (v - m) / v;
                // The hue is scaled to 0 to 6. Its integer part picks a 60-degree sector, and its
                // fraction slides one channel between m and v inside that sector.
                h *= 6.0;
                sextant = (int)h;
                fract = h - sextant;
                vsf = v * sv * fract;
                mid1 = m + vsf;
                mid2 = v - vsf;

                switch (sextant) {
                    case 0:
                    case 6: // a hue of 1 is a full turn, the same as 0
                        r = v;
                        g = mid1;
                        b = m;
                        break;
                    case 1: r = mid2;
                        g = v;
                        b = m;
                        break;
                    case 2:
                        r = m;
                        g = v;
                        b = mid1;
                        break;
                    case 3:
                        r = m;
                        g = mid2;
                        b = v;
                        break;
                    case 4:
                        r = mid1;
                        g = m;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = m;
                        b = mid2;
                        break;
                }
            }
            // Channels are scaled to 0 to 255. Convert.ToByte rounds to the nearest value and
            // throws OverflowException outside that range, so inputs must stay within 0 to 1.
            return new Color() {
                R = Convert.ToByte(r * 255.0f),
                G = Convert.ToByte(g * 255.0f),
                B = Convert.ToByte(b * 255.0f),
                A = Convert.ToByte(a * 255.0f)
            };
        }

        /// <summary>
        /// Converts a color from RGB space to HSL space
        /// </summary>
        /// <param name="rgb">The RGB color to convert</param>
        /// <param name="h">The hue of the color (range [0f, 1f])</param>
        /// <param name="s">The saturation of the color (range [0f, 1f])</param>
        /// <param name="l">The luminance of the color (range [0f, 1f])</param>
        public static void RGBtoHSL(Color rgb, out double h, out double s, out double l) {
            // Channels are scaled to 0 to 1.
            double r = ((double)rgb.R) / 255;
            double g = ((double)rgb.G) / 255;
            double b = ((double)rgb.B) / 255;


            h = 0;
            s = 0;
            l = 0;
            double max = Math.Max(r, g);
            max = Math.Max(max, b);
            double min = Math.Min(r, g);
            min = Math.Min(min, b);
            // get luminance value
            l = (min + max) / 2;
            // Black returns with h and s both 0, and grays return at the zero-delta check with s 0
            // and h 0.
            if (l <= 0)
                return;
            // get saturation value
            double delta = max - min;
            s = delta;
            if (s > 0) {
                // The spread is divided by max + min when l is at most 0.5, and by 2 − max − min
                // otherwise. Pure red (1, 0, 0) has l 0.5 and delta 1, so s is 1.
                s = s / (l <= 0.5 ? (max + min) : 2 - max - min);
            } else {
                return;
            }
            // get hue value
            double dr = (max - r) / delta;
            double dg = (max - g) / delta;
            double db = (max - b) / delta;
            // determine hue based on which channel holds the max value
            if (r == max)
                h = g == min ? 5 + db : 1 - dg;
            else if (g == max)
                h = b == min ? 1 + dr : 3 - db;
            else
                h = r == min ? 3 + dg : 5 - dr;
            h = h / 6;
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Media;
using Nini.Config;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ImmerseLib
{
    /// <summary>
    /// Converts typed values to and from their string form in the INI config.
    /// </summary>
    class SettingsConvertor
    {

        /// <summary>
        /// Sets the color value to the config.
        /// </summary>
        /// <param name="config">IConfig provided by the SettingsBase</param>
        /// <param name="cfg_id">String id of the configuration setting</param>
        /// <param name="c">the color</param>
        public static void setValue(IConfig config, string cfg_id, Color c)
        {
            config.Set(cfg_id, hexStringFromColor(c));
        }

        /// <summary>
        /// Gets the color value from the config.
        /// </summary>
        /// <param name="config">IConfig provided by the SettingsBase</param>
        /// <param name="cfg_id">String id of the configuration setting</param>
        /// <returns>the color</returns>
        public static Color getColor(IConfig config, string cfg_id)
        {
            return (Color)ColorConverter.ConvertFromString(config.Get(cfg_id));
        }

        private static string hexStringFromColor(Color c)
        {
            // Written as #AARRGGBB, a form ColorConverter reads back when the value is loaded.
            return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.A, c.R, c.G, c.B);
        }

        /// <summary>
        /// Sets the value to the config.
        /// </summary>
        /// <param name="config">IConfig provided by the SettingsBase</param>
        /// <param name="cfg_id">String id of the configuration setting</param>
        /// <param name="ff">FontFamily to set</param>
        public static void setValue(IConfig config, string cfg_id, FontFamily ff)
        {
            config.Set(cfg_id, ff.Source);
        }

        /// <summary>
        /// Gets the value from the config.
        /// </summary>
        /// <param name="config">IConfig provided by the SettingsBase</param>
        /// <param name="cfg_id">String id of the configuration setting</param>
        /// <returns>FontFamily from the config</returns>
        public static FontFamily getFontFamily(IConfig config, string cfg_id)
        {
            return new FontFamily(config.Get(cfg_id));
        }

        /// <summary>
        /// Sets the value to the config.
        /// </summary>
        /// <param name="config">IConfig provided by the SettingsBase</param>
        /// <param name="cfg_id">String id of the configuration setting</param>
        /// <param name="d">Double to set</param>
        public static void setValue(IConfig config, string cfg_id, Double d)
        {
            config.Set(cfg_id, d);
        }

        /// <summary>
        /// Sets the values to the config.
        /// </summary>
        /// <param name="config">IConfig provided by the SettingsBase</param>
        /// <param name="cfg_id">String id of the configuration setting</param>
        /// <param name="i">int to set</param>
        public static void setValue(IConfig config, string cfg_id, int i)
        {
            config.Set(cfg_id, i);
        }

        /// <summary>
        /// Gets the value from the config.
        /// </summary>
        /// <param name="config">IConfig provided by the SettingsBase</param>
        /// <param name="cfg_id">String id of the configuration setting</param>
        /// <returns>Double from the config</returns>
        public static Double getDouble(IConfig config, string cfg_id)
        {
            return config.GetDouble(cfg_id);
        }

        /// <summary>
        /// The list is stored as a BinaryFormatter stream encoded in Base64, so it fits on one INI
        /// line.
        /// </summary>
        public static void setValue(IConfig config, string cfg_id, List<string> ls)
        {
           
            MemoryStream ms = new MemoryStream();

            BinaryFormatter bf = new BinaryFormatter();

            bf.Serialize(ms,ls);

            string enc = Convert.ToBase64String(ms.ToArray());

            config.Set(cfg_id, enc);

        }

        public static List<string> getStringList(IConfig config, string cfg_id)
        {
            string enc = config.GetString(cfg_id);

            BinaryFormatter bf = new BinaryFormatter();
            // The binder limits which types may appear in the stored data while deserializing.
            bf.Binder = new StringListBinder();

            MemoryStream ms = new MemoryStream();

            byte[] data = Convert.FromBase64String(enc);
            ms.Write(data, 0, data.Length);

            ms.Seek(0, SeekOrigin.Begin);

            return (List<string>)bf.Deserialize(ms);
        }

        /// <summary>
        /// Only allows the types that make up a list of strings to be deserialized.
        /// </summary>
        private sealed class StringListBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Unknown or unresolvable types give null and fall through to the exception.
                Type t = Type.GetType(typeName + ", " + assemblyName);
                if (t == typeof(List<string>) || t == typeof(string) || t == typeof(string[]))
                {
                    return t;
                }
                throw new SerializationException("Unexpected type in string list: " + typeName);
            }
        }

        public static void setValue(IConfig config, string cfg_id, bool b)
        {
            config.Set(cfg_id, b);
        }

        public static bool getBool(IConfig config, string cfg_id)
        {
            // A missing key reads as true.
            return config.GetBoolean(cfg_id, true);
        }



        internal static int getInt(IConfig config, string cfg_id)
        {
            return config.GetInt(cfg_id);
        }

        internal static DateTime getDateTime(IConfig config, string cfg_id)
        {
            // Stored as the 64-bit value from DateTime.ToBinary, which keeps the kind of the
            // DateTime through the round trip.
            return DateTime.FromBinary(config.GetLong(cfg_id));
        }

        internal static void setValue(IConfig config, string cfg_id, DateTime dt)
        {
            config.Set(cfg_id, dt.ToBinary());
        }
    }
}

/*
 * Checks SettingsConvertor on a Nini IniConfig. It round-trips a string list, a DateTime and
 * bools, refuses a stored list of another element type and reads a missing bool as true. It also
 * checks that Utils.serializeToString output deserializes back and that non-Base64 input throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ImmerseLib.Util;
using Nini.Config;
using Xunit;

namespace ImmerseLib.Tests
{
    public class SettingsConvertorTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts from an empty "User"
        /// section.
        /// </summary>
        readonly IConfig config = new IniConfigSource().AddConfig("User");

        /// <summary>
        /// Calls the setValue overload for the value's type by reflection: a compiled call makes
        /// Mono read every setValue overload, and some of them take WPF types that Mono lacks.
        /// </summary>
        void setValue(string key, object value)
        {
            // Picks the first setValue whose third parameter type equals the value's exact runtime
            // type. If none matches, nothing is stored. Name is checked before GetParameters, so
            // other methods' parameters are never read.
            foreach (MethodInfo method in typeof(SettingsConvertor).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                try
                {
                    if (method.Name == "setValue" && method.GetParameters()[2].ParameterType == value.GetType())
                    {
                        method.Invoke(null, new object[] { config, key, value });
                        return;
                    }
                }
                catch (FileNotFoundException)
                {
                }
            }
        }

        [Fact]
        public void AStringListComesBackAsItWasStored()
        {
            setValue("fileHistory", new List<string> { @"C:\a.txt", "b.rtf" });

            Assert.Equal(new[] { @"C:\a.txt", "b.rtf" }, SettingsConvertor.getStringList(config, "fileHistory"));
        }

        [Fact]
        public void AStoredListOfAnotherTypeIsRefused()
        {
            MemoryStream stream = new MemoryStream();
            // A List<int> stored as Base64 BinaryFormatter bytes, so the data decodes but holds
            // the wrong type.
            new BinaryFormatter().Serialize(stream, new List<int> { 1, 2 });
            config.Set("fileHistory", Convert.ToBase64String(stream.ToArray()));

            Assert.Throws<SerializationException>(() => SettingsConvertor.getStringList(config, "fileHistory"));
        }

        [Fact]
        public void BoolsAndDatesReadBackAndAMissingBoolIsTrue()
        {
            DateTime checkedAt = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
            setValue("lastUpdChck", checkedAt);
            setValue("spellCheck", false);

            Assert.Equal(checkedAt, SettingsConvertor.getDateTime(config, "lastUpdChck"));
            // The Kind must survive as well as the value, not just the ticks.
            Assert.Equal(DateTimeKind.Local, SettingsConvertor.getDateTime(config, "lastUpdChck").Kind);
            Assert.False(SettingsConvertor.getBool(config, "spellCheck"));
            // "fileResume" is never set in this test's fresh config.
            Assert.True(SettingsConvertor.getBool(config, "fileResume"));
        }

        [Serializable]
        class PanelSettings
        {
            public string dateFormatString = "ddd, MMM d";
        }

        [Fact]
        public void APanelConfigStringRoundTripsAndGarbageIsRejected()
        {
            // The default format is replaced, so reading it back proves the stored value was used.
            string configString = Utils.serializeToString(new PanelSettings { dateFormatString = "dd/MM/yyyy" });

            Assert.Equal("dd/MM/yyyy", ((PanelSettings)Utils.deserializeFromString(configString)).dateFormatString);
            // The space and '!' are not Base64 characters.
            Assert.Throws<FormatException>(() => Utils.deserializeFromString("not base64!"));
        }
    }
}

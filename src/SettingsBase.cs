/*
 * Gives settings classes typed get and set access to one section of a Nini configuration source,
 * with subclasses choosing the source and section through the two abstract methods. Each accessor
 * calls getConfig() afresh. Colors, fonts, numbers, dates, booleans and string lists are converted
 * by SettingsConvertor on every call, while strings and objects go straight to the IConfig. Values
 * change only in memory until save() writes the whole source, and reload() re-reads it.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using Nini.Config;
using ChooseFontDialog;

namespace ImmerseLib
{
    public abstract class SettingsBase
    {
        /// <summary>
        /// Every accessor below resolves through these. A subclass that returns a shared source, as
        /// AutoSaveSettings does with the application source, reads and writes alongside the other
        /// sections in it.
        /// </summary>
        public abstract IConfigSource getSource();
        public abstract IConfig getConfig();

        public event SettingsChangeEventHandler SettingsChange;
        /// <summary>
        /// Raises SettingsChange with this instance as sender; with no subscribers it does nothing.
        /// </summary>
        protected void OnSettingsChange(EventArgs e)
        {
            if (SettingsChange != null)
            {
                SettingsChange(this, e);
            }
        }

        public void setValue(string cfg_id, Color c)
        {
            SettingsConvertor.setValue(getConfig(), cfg_id, c);
        }

        public Color getColor(string cfg_id)
        {
            return SettingsConvertor.getColor(getConfig(), cfg_id);
        }

        public void setValue(string cfg_id, FontFamily ff)
        {
            SettingsConvertor.setValue(getConfig(), cfg_id, ff);
        }

        public FontFamily getFontFamily(string cfg_id)
        {
            return SettingsConvertor.getFontFamily(getConfig(), cfg_id);
        }

        public void setValue(string cfg_id, int i)
        {
            SettingsConvertor.setValue(getConfig(), cfg_id, i);
        }

        public int getInt(string cfg_id)
        {
            return SettingsConvertor.getInt(getConfig(), cfg_id);
        }

        public void setValue(string cfg_id, double d)
        {
            SettingsConvertor.setValue(getConfig(), cfg_id, d);
        }

        public double getDouble(string cfg_id)
        {
            return SettingsConvertor.getDouble(getConfig(), cfg_id);
        }

        public void setValue(string cfg_id, DateTime dt)
        {
            SettingsConvertor.setValue(getConfig(), cfg_id, dt);
        }

        public DateTime getDateTime(string cfg_id)
        {
            return SettingsConvertor.getDateTime(getConfig(), cfg_id);
        }

        public void setValue(string cfg_id, bool b)
        {
            SettingsConvertor.setValue(getConfig(), cfg_id, b);
        }

        public bool getBool(string cfg_id)
        {
            return SettingsConvertor.getBool(getConfig(), cfg_id);
        }

        /// <summary>
        /// Uses hasValue, so a key that exists with an empty value is read as is. A missing key is
        /// first set to the default in memory and then read back through getBool.
        /// </summary>
        public bool getBool(string cfg_id, bool defaultValue)
        {
            if (!hasValue(cfg_id))
                setValue(cfg_id, defaultValue);
            return getBool(cfg_id);
        }

        public void setValue(string cfg_id, List<string> ls)
        {
            SettingsConvertor.setValue(getConfig(), cfg_id, ls);
        }

        public List<string> getStringList(string cfg_id)
        {
            return SettingsConvertor.getStringList(getConfig(), cfg_id);
        }

        public void setValue(string cfg_id, string s)
        {
            getConfig().Set(cfg_id, s);
        }

        public void setValue(string cfg_id, object o)
        {
            getConfig().Set(cfg_id, o);
        }

        public string getString(string cfg_id)
        {
            return getConfig().GetString(cfg_id);
        }

        /// <summary>
        /// Gets a string from the configuration, sets it to default if it is empty.
        /// </summary>
        /// <param name="cfg_id"></param>
        /// <param name="defaultString"></param>
        /// <returns></returns>
        public string getString(string cfg_id, string defaultString)
        {
            // Unlike getBool with a default, a key that is present but empty also counts as unset
            // here and is overwritten with the default.
            if (string.IsNullOrEmpty(getConfig().GetString(cfg_id)))
                setValue(cfg_id, defaultString);
            return getConfig().GetString(cfg_id);
        }

        public bool settingIsEmpty(string cfg_id)
        {
            // True both for a missing key and for one stored as an empty string.
            return string.IsNullOrEmpty(getConfig().Get(cfg_id));
        }

        public bool hasValue(string cfg_id)
        {
            return getConfig().Contains(cfg_id);
        }

        public string getSetting(string cfg_id)
        {
            return getConfig().Get(cfg_id);
        }

        public void setDirect(string key, string value)
        {
            getConfig().Set(key, value);
        }

        public void save()
        {
            // Saves the entire source, so sections owned by other settings objects on the same
            // source are written too.
            getSource().Save();
        }

        public void reload()
        {
            getSource().Reload();
        }
    }
}

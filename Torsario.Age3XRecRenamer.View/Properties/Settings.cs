/*
 * Holds the Rename dialog's user-scoped options, each a typed property over the
 * ApplicationSettingsBase indexer, with its default in an attribute. Default is one shared
 * instance wrapped by Synchronized, so access to it is locked across threads. Save assigns the two
 * list settings again before writing.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;

namespace Torsario.Age3XRecRenamer.View.Properties
{
    // The user settings of the Rename dialog, kept in the user's user.config.
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Created once, when the class is first used, and shared through Default.
        /// </summary>
        private static Settings defaultInstance =
            (Settings)ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Prefix
        {
            get { return (string)this["Prefix"]; }
            set { this["Prefix"] = value; }
        }

        /// <summary>
        /// The separator defaults give the names the tests expect, such as
        /// P1+P3_vs_P2+P4_texas_Supremacy.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("_")]
        public string FieldSeparator
        {
            get { return (string)this["FieldSeparator"]; }
            set { this["FieldSeparator"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("+")]
        public string PlayerSeparator
        {
            get { return (string)this["PlayerSeparator"]; }
            set { this["PlayerSeparator"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("_vs_")]
        public string TeamSeparator
        {
            get { return (string)this["TeamSeparator"]; }
            set { this["TeamSeparator"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Suffix
        {
            get { return (string)this["Suffix"]; }
            set { this["Suffix"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IncludeCiv
        {
            get { return (bool)this["IncludeCiv"]; }
            set { this["IncludeCiv"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DeleteOldFile
        {
            get { return (bool)this["DeleteOldFile"]; }
            set { this["DeleteOldFile"] = value; }
        }

        /// <summary>
        /// Starts as an empty serialized string list.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("<ArrayOfString />")]
        public StringCollection ListBoxLabels
        {
            get { return (StringCollection)this["ListBoxLabels"]; }
            set { this["ListBoxLabels"] = value; }
        }

        /// <summary>
        /// Starts as an empty serialized list whose entries may be of any type.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("<ArrayOfAnyType />")]
        public ArrayList ListBoxValues
        {
            get { return (ArrayList)this["ListBoxValues"]; }
            set { this["ListBoxValues"] = value; }
        }

        public override void Save()
        {
            // Mono writes a list changed in place as an empty value, so both lists are set
            // again before they are saved.
            ListBoxLabels = ListBoxLabels;
            ListBoxValues = ListBoxValues;
            // base.Save writes the settings only after both lists have been assigned.
            base.Save();
        }
    }
}

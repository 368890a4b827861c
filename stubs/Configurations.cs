// Stand-in for the maker's configuration library (Zensaro.Common.Data.Configurations): reads
// appSettings of a .config file, and keeps the user's saved settings in an XML file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Zensaro.Common.Data.Configurations
{
    public interface IConfigurationAccess
    {
        string GetValue(string key);
    }

    /// <summary>
    /// Reads &lt;configuration&gt;&lt;appSettings&gt;&lt;add key="" value=""/&gt; from a file.
    /// </summary>
    public class ConfigurationAccess : IConfigurationAccess
    {
        private readonly string _path;

        private ConfigurationAccess(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The file is read again on every GetValue, so useCache changes nothing here.
        /// </summary>
        public static IConfigurationAccess GetConfigurationInstance(string path, bool useCache)
        {
            return new ConfigurationAccess(path);
        }

        /// <summary>
        /// Null when the file or the key is missing, or the file can't be read.
        /// </summary>
        public string GetValue(string key)
        {
            XDocument doc = XmlFile.Load(_path);
            if (doc == null)
            {
                return null;
            }
            return doc.Root.Elements("appSettings").Elements("add")
                .Where(e => (string)e.Attribute("key") == key)
                .Select(e => (string)e.Attribute("value")).FirstOrDefault();
        }
    }

    internal static class XmlFile
    {
        /// <summary>
        /// Null when the file is missing, empty or not well-formed XML.
        /// </summary>
        public static XDocument Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            try
            {
                return XDocument.Load(path);
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }

    public class UserSetting
    {
        public string ArrayType { get; set; }

        public string AnalysisType { get; set; }

        /// <summary>
        /// File name of the workflow script in the library.
        /// </summary>
        public string WorkflowScript { get; set; }

        public DateTime SubmitTime { get; set; }

        public List<KeyValuePair<string, string>> Settings { get; set; }
    }

    public interface IUserSettingIO : IDisposable
    {
        string ConfigurationFile { get; set; }

        List<UserSetting> GetUserSettingData();

        List<UserSetting> GetDateOrderedUserSettings(string arrayType);

        UserSetting GetSettingsForArrayAndWorkflow(string arrayType, string workflowScript);

        void DeleteUserSetting(string arrayType, string workflowScript);

        void SetParameters(UserSetting setting);

        bool FileIsValid(ref string msg);
    }

    /// <summary>
    /// Saved settings in an XML file: &lt;UserSettings&gt; holding one &lt;UserSetting&gt; per array
    /// type and workflow script, each with its &lt;Setting Key Value/&gt; entries.
    /// </summary>
    public class UserSettingSupportXML : IUserSettingIO
    {
        private const string RootName = "UserSettings";
        private const string SettingName = "UserSetting";

        public string ConfigurationFile { get; set; }

        /// <summary>
        /// Null when the file is missing, empty or invalid.
        /// </summary>
        public List<UserSetting> GetUserSettingData()
        {
            XDocument doc = Load();
            if (doc == null)
            {
                return null;
            }
            return doc.Root.Elements(SettingName).Select(e => new UserSetting
            {
                ArrayType = (string)e.Attribute("ArrayType"),
                AnalysisType = (string)e.Attribute("AnalysisType"),
                WorkflowScript = (string)e.Attribute("WorkflowScript"),
                SubmitTime = DateTime.Parse((string)e.Attribute("SubmitTime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                Settings = e.Elements("Setting").Select(s => new KeyValuePair<string, string>((string)s.Attribute("Key"), (string)s.Attribute("Value"))).ToList(),
            }).ToList();
        }

        /// <summary>
        /// The array type's settings, newest first.
        /// </summary>
        public List<UserSetting> GetDateOrderedUserSettings(string arrayType)
        {
            List<UserSetting> settings = GetUserSettingData();
            return settings == null ? null : settings.Where(s => s.ArrayType == arrayType).OrderByDescending(s => s.SubmitTime).ToList();
        }

        public UserSetting GetSettingsForArrayAndWorkflow(string arrayType, string workflowScript)
        {
            List<UserSetting> settings = GetUserSettingData();
            return settings == null ? null : settings.FirstOrDefault(s => s.ArrayType == arrayType && s.WorkflowScript == workflowScript);
        }

        public void DeleteUserSetting(string arrayType, string workflowScript)
        {
            XDocument doc = Load();
            if (doc != null)
            {
                Find(doc, arrayType, workflowScript).Remove();
                doc.Save(ConfigurationFile);
            }
        }

        /// <summary>
        /// Adds the setting, or replaces the one saved for the same array type and script.
        /// </summary>
        public void SetParameters(UserSetting setting)
        {
            XDocument doc = Load() ?? new XDocument(new XElement(RootName));
            Find(doc, setting.ArrayType, setting.WorkflowScript).Remove();
            doc.Root.Add(new XElement(SettingName,
                new XAttribute("ArrayType", setting.ArrayType),
                new XAttribute("AnalysisType", setting.AnalysisType),
                new XAttribute("WorkflowScript", setting.WorkflowScript),
                new XAttribute("SubmitTime", setting.SubmitTime.ToString("o", CultureInfo.InvariantCulture)),
                (setting.Settings ?? new List<KeyValuePair<string, string>>()).Select(s => new XElement("Setting", new XAttribute("Key", s.Key), new XAttribute("Value", s.Value)))));
            doc.Save(ConfigurationFile);
        }

        /// <summary>
        /// False, with a message, when the file was missing or invalid: it is then replaced by an
        /// empty one.
        /// </summary>
        public bool FileIsValid(ref string msg)
        {
            if (Load() != null)
            {
                return true;
            }
            msg = string.Format("The user settings file {0} was missing or invalid and has been reset.", ConfigurationFile);
            new XDocument(new XElement(RootName)).Save(ConfigurationFile);
            return false;
        }

        public void Dispose()
        {
        }

        private XDocument Load()
        {
            XDocument doc = XmlFile.Load(ConfigurationFile);
            return doc != null && doc.Root.Name == RootName ? doc : null;
        }

        private static IEnumerable<XElement> Find(XDocument doc, string arrayType, string workflowScript)
        {
            return doc.Root.Elements(SettingName)
                .Where(e => (string)e.Attribute("ArrayType") == arrayType && (string)e.Attribute("WorkflowScript") == workflowScript)
                .ToList();
        }
    }
}

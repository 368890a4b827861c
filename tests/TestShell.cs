/*
 * Builds a throwaway environment for the analysis-setup tests. A fresh folder under the system
 * temp path holds two appSettings files, a library folder, and paths for user settings and
 * workflow history. The constructor fills both the static DIContainer and a new Unity container,
 * then builds the module from the Unity container. Tests write scripts and saved settings into
 * this environment with Script and Settings, call Load to run the data initialisation, and inspect
 * the outcome through Message, Lib and Archived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Utilities;
using Xunit;
using Zensaro.AnalysisApplication.AnalysisSetup;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.Core.Common;
using Zensaro.WorkflowFramework;

// DIContainer is static and shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AnalysisSetup.Tests
{
    /// <summary>
    /// Does the shell's part for a test: configuration files, a library folder and a container
    /// with the module constructed in it. Folders are left behind, as the module watches the
    /// library for reference-model changes that its handler can't take here.
    /// </summary>
    public class TestShell : IIxmelorTransmiss
    {
        public TestShell()
        {
            // A Guid in "N" format (32 hex digits, no hyphens) gives each shell its own folder, so
            // one test's files never meet another's.
            Root = Path.Combine(Path.GetTempPath(), "analysis-setup-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(LibraryPath = Path.Combine(Root, "library"));
            UserSettingsFilePath = Path.Combine(Root, "usersettings.xml");
            SystemConfigurationFullName = Path.Combine(Root, "system.config");
            AWConfigurationFullName = Path.Combine(Root, "analysisapp.config");
            HistoryFile = Path.Combine(Root, "history.xml");
            // Config takes alternating keys and values; only the library folder is created here,
            // so the work and temp folders named below Root exist only if a test makes them.
            Config(SystemConfigurationFullName, AffxResource.WorkflowScriptFileExtName, "wfs", AffxResource.ConfigIntendedUseKey, "RUO",
                "affx.refmodel.version", "APT2", UtilitiesHelper.LocalWorkFolderKey, Path.Combine(Root, "work"),
                UtilitiesHelper.TempPathKey, Path.Combine(Root, "temp"));
            // The workflow DB path entry names HistoryFile, so tests supply workflow history by
            // writing that file.
            Config(AWConfigurationFullName, IxmelorResource.AWConfigSchemaVersion, "2.0", UtilitiesHelper.WorkflowDBPathKey, HistoryFile);

            DIContainer.Register<ILogger>(IxmelorResource.TextLoggerKey, new TextLogger(Path.Combine(Root, "log.txt")));
            foreach (string analysisType in new[] { "CN", "EXP" })
            {
                // A separate CreationManager goes under each analysis type key, "CN" and "EXP",
                // the same types the tests' scripts use.
                DIContainer.Register<IWorkflowCreationManager>(analysisType, new CreationManager());
            }
            Container = new UnityContainer();
            Container.RegisterInstance<IRegionManager>(new RegionManager());
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // The shell registers itself as IIxmelorTransmiss, and all three instances are in the
            // container before the module is built from it.
            Container.RegisterInstance<IIxmelorTransmiss>(this);
            Module = new AnalysisSetupModule(Container);
        }

        public string Root { get; private set; }

        public string HistoryFile { get; private set; }

        public IUnityContainer Container { get; private set; }

        public AnalysisSetupModule Module { get; private set; }

        public IAnalysisData Data
        {
            get { return Container.Resolve<IAnalysisData>(); }
        }

        public string UserSettingsFilePath { get; private set; }

        public string SystemConfigurationFullName { get; private set; }

        public string AWConfigurationFullName { get; private set; }

        public string LibraryPath { get; private set; }

        public bool IsAppClose { get; set; }

        public IList<string> ErrorMessageList { get; set; }

        /// <summary>
        /// Loads the library as the view model does; the messages go to ErrorMessageList.
        /// </summary>
        public TestShell Load()
        {
            bool isAppClose = false;
            IList<string> messages = new List<string>();
            // Properties can't be passed by ref, so the outputs land in locals and are copied
            // afterwards; returning this lets a test chain shell.Load() inline.
            Data.InitializeDataContent(UserSettingsFilePath, SystemConfigurationFullName, AWConfigurationFullName, LibraryPath, ref isAppClose, ref messages);
            IsAppClose = isAppClose;
            ErrorMessageList = messages;
            return this;
        }

        public string Message(string start)
        {
            // Single throws when no message, or more than one, starts with the prefix; it also
            // throws before Load has set ErrorMessageList.
            return ErrorMessageList.Single(m => m.StartsWith(start));
        }

        public string Lib(string file)
        {
            return Path.Combine(LibraryPath, file);
        }

        /// <summary>
        /// True when the file left the library for a folder below it.
        /// </summary>
        public bool Archived(string file)
        {
            // The name doubles as the search pattern; with the file gone from the top level,
            // exactly one match below means it moved into a subfolder, while two copies below give
            // false.
            return !File.Exists(Lib(file)) && Directory.GetFiles(LibraryPath, file, SearchOption.AllDirectories).Length == 1;
        }

        public static void Config(string path, params string[] keyValues)
        {
            // Save overwrites any existing file with <configuration><appSettings> holding one <add
            // key value> per pair.
            new XDocument(new XElement("configuration", new XElement("appSettings",
                Pairs(keyValues, (key, value) => new XElement("add", new XAttribute("key", key), new XAttribute("value", value)))))).Save(path);
        }

        /// <summary>
        /// One element for each pair of the list: name, value, name, value...
        /// </summary>
        public static IEnumerable<XElement> Pairs(string[] pairs, Func<string, string, XElement> element)
        {
            // Integer division drops an unpaired last item: five strings give Range(0, 2), pairing
            // items 0 with 1 and 2 with 3.
            return Enumerable.Range(0, pairs.Length / 2).Select(i => element(pairs[2 * i], pairs[2 * i + 1]));
        }

        /// <summary>
        /// A workflow script; a null field is left out, defaults are "Key=Value".
        /// </summary>
        public string Script(string file, string arrayType, string analysisType, string displayName,
            string schema = "2.0", string intendedUse = "RUO", params string[] defaults)
        {
            // Field returns null for a null value and XElement skips null content, so that element
            // is omitted. NAVersion is always written and becomes just "na" when arrayType is
            // null. Each default is split on '=': "Mode=Fast" gives Key "Mode" and Value "Fast",
            // and a default with no '=' throws IndexOutOfRangeException.
            new XElement("WorkflowScript",
                Field("ArrayType", arrayType), Field("AnalysisType", analysisType), Field("DisplayName", displayName),
                Field("SchemaVersion", schema), Field("IntendedUse", intendedUse), Field("NAVersion", "na" + arrayType),
                new XElement("Defaults", defaults.Select(d => new XElement("Default",
                    new XAttribute("Key", d.Split('=')[0]), new XAttribute("Value", d.Split('=')[1]))))).Save(Lib(file));
            return Lib(file);
        }

        /// <summary>
        /// Saved settings: "arrayType|analysisType|script|year", newest by year.
        /// </summary>
        public void Settings(params string[] settings)
        {
            // Each call rewrites the whole file. A year becomes 1 January of that year in
            // round-trip format, so "2021" gives 2021-01-01T00:00:00.0000000, and a non-numeric
            // year makes int.Parse throw.
            new XDocument(new XElement("UserSettings", settings.Select(s => s.Split('|')).Select(s => new XElement("UserSetting",
                new XAttribute("ArrayType", s[0]), new XAttribute("AnalysisType", s[1]), new XAttribute("WorkflowScript", s[2]),
                new XAttribute("SubmitTime", new DateTime(int.Parse(s[3]), 1, 1).ToString("o")))))).Save(UserSettingsFilePath);
        }

        private static XElement Field(string name, string value)
        {
            return value == null ? null : new XElement(name, value);
        }

        /// <summary>
        /// An empty implementation whose only use here is the per-analysis-type registration in the
        /// constructor.
        /// </summary>
        private class CreationManager : IWorkflowCreationManager
        {
        }
    }
}

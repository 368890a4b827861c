// Stand-in for the maker's workflow framework (Zensaro.WorkflowFramework): workflow scripts and the
// workflow history as XML files, schema-version rules, the library archive, a static container
// the host registers into, and a plain stand-in for the workflow engine's cancel job.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zensaro.Common.Data.Configurations;

namespace Zensaro.WorkflowFramework
{
    #region Container

    /// <summary>
    /// Services the host registers by name; an unregistered name throws.
    /// </summary>
    public static class DIContainer
    {
        private static readonly Dictionary<string, object> _services = new Dictionary<string, object>();

        public static void Register<T>(string name, T service)
        {
            lock (_services)
            {
                _services[typeof(T).FullName + "/" + name] = service;
            }
        }

        public static T Resolve<T>(string name)
        {
            lock (_services)
            {
                object service;
                if (!_services.TryGetValue(typeof(T).FullName + "/" + name, out service))
                {
                    throw new KeyNotFoundException(string.Format("No {0} is registered under '{1}'.", typeof(T).Name, name));
                }
                return (T)service;
            }
        }
    }

    /// <summary>
    /// Registered in DIContainer under an analysis type when the application supports it.
    /// </summary>
    public interface IWorkflowCreationManager
    {
    }

    #endregion

    #region Workflow scripts

    public class WorkflowDBInformation
    {
        public string ArrayType { get; set; }

        public string AnalysisType { get; set; }

        public string DisplayName { get; set; }

        public string SchemaVersion { get; set; }

        public string IntendedUse { get; set; }

        public string NAVersion { get; set; }
    }

    /// <summary>
    /// A workflow script is an XML file: &lt;WorkflowScript&gt; holds ArrayType, AnalysisType,
    /// DisplayName, SchemaVersion, IntendedUse and NAVersion elements, and &lt;Defaults&gt; with
    /// &lt;Default Key Value/&gt; entries.
    /// </summary>
    public class DBWorkflowDataAccess
    {
        /// <summary>
        /// An unreadable file leaves the information empty. The file is read and closed at once,
        /// so keepOpen changes nothing here.
        /// </summary>
        public void GetWorkflowTemplateInformation(string workflowScript, ref WorkflowDBInformation info, bool keepOpen)
        {
            XElement root = Load(workflowScript);
            if (root == null)
            {
                return;
            }
            info.ArrayType = (string)root.Element("ArrayType");
            info.AnalysisType = (string)root.Element("AnalysisType");
            info.DisplayName = (string)root.Element("DisplayName");
            info.SchemaVersion = (string)root.Element("SchemaVersion");
            info.IntendedUse = (string)root.Element("IntendedUse");
            info.NAVersion = (string)root.Element("NAVersion");
        }

        public List<KeyValuePair<string, string>> GetWorkflowDefaults(string workflowScript)
        {
            XElement root = Load(workflowScript);
            if (root == null)
            {
                return new List<KeyValuePair<string, string>>();
            }
            return root.Elements("Defaults").Elements("Default")
                .Select(d => new KeyValuePair<string, string>((string)d.Attribute("Key"), (string)d.Attribute("Value"))).ToList();
        }

        private static XElement Load(string workflowScript)
        {
            XDocument doc = XmlFile.Load(workflowScript);
            return doc != null && doc.Root.Name == "WorkflowScript" ? doc.Root : null;
        }
    }

    public static class UtilitiesHelper
    {
        /// <summary>Analysis-app configuration key of the workflow history file.</summary>
        public const string WorkflowDBPathKey = "workflow.history.file";

        /// <summary>System configuration key of the local work folder.</summary>
        public const string LocalWorkFolderKey = "local.work.folder";

        /// <summary>System configuration key of the temporary folder.</summary>
        public const string TempPathKey = "local.temp.folder";

        public enum VersionStatus
        {
            Unknown,
            OK,
            TooOld,
            TooNew,
        }

        public static bool NumberIsValid(string value)
        {
            double number;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// OK when the script's version equals the supported one, or, where point versions are
        /// allowed, has the same major number; else TooOld or TooNew. Unknown when either is not a
        /// number.
        /// </summary>
        public static VersionStatus CompareSchemaVersion(string supportedVersion, string scriptVersion, bool pointVersionOk)
        {
            double supported, script;
            if (!double.TryParse(supportedVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out supported)
                || !double.TryParse(scriptVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out script))
            {
                return VersionStatus.Unknown;
            }
            if (supported == script || (pointVersionOk && Math.Floor(supported) == Math.Floor(script)))
            {
                return VersionStatus.OK;
            }
            return script < supported ? VersionStatus.TooOld : VersionStatus.TooNew;
        }

        public static string GetAnalysisAppConfigrationByKey(string analysisAppConfig, string key)
        {
            return ConfigurationAccess.GetConfigurationInstance(analysisAppConfig, false).GetValue(key);
        }

        public static string GetConfigWorkflowDBPath(string analysisAppConfig)
        {
            return GetAnalysisAppConfigrationByKey(analysisAppConfig, WorkflowDBPathKey);
        }

        public static string GetgLocalWorkFolder(string systemConfig)
        {
            return ConfigurationAccess.GetConfigurationInstance(systemConfig, false).GetValue(LocalWorkFolderKey);
        }

        public static string GetConfigTempPath(string systemConfig)
        {
            return ConfigurationAccess.GetConfigurationInstance(systemConfig, false).GetValue(TempPathKey);
        }

        public static string GetNAVersion(string workflowScript)
        {
            WorkflowDBInformation info = new WorkflowDBInformation();
            new DBWorkflowDataAccess().GetWorkflowTemplateInformation(workflowScript, ref info, false);
            return info.NAVersion;
        }
    }

    public static class WorkflowUtilities
    {
        /// <summary>System configuration key: "true" allows a script whose schema differs only in its point version.</summary>
        public const string PointVersionOkKey = "workflow.schema.pointversion.ok";

        /// <summary>
        /// The schema versions the analysis-app configuration lists (comma-separated); false when it
        /// lists none or can't be read.
        /// </summary>
        public static bool GetSupportedSchemaVersion(string analysisAppConfig, string systemConfig, ref List<string> versions, ref bool pointVersionOk)
        {
            string value = UtilitiesHelper.GetAnalysisAppConfigrationByKey(analysisAppConfig, Utilities.IxmelorResource.AWConfigSchemaVersion);
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            versions.AddRange(value.Split(',').Select(v => v.Trim()));
            string pointVersion = ConfigurationAccess.GetConfigurationInstance(systemConfig, false).GetValue(PointVersionOkKey);
            if (pointVersion != null)
            {
                pointVersionOk = string.Equals(pointVersion, "true", StringComparison.OrdinalIgnoreCase);
            }
            return true;
        }

        /// <summary>
        /// The history's workflows whose schema version is not among the supported ones.
        /// </summary>
        public static List<WorkflowItem> GetNonSupportedWorkflows(string workflowHistoryFile, List<string> supportedVersions)
        {
            return WorkflowHistoryDataAccess.ReadItems(workflowHistoryFile).Where(w => !supportedVersions.Contains(w.SchemaVersion)).ToList();
        }
    }

    #endregion

    #region Archive

    public static class FileArchive
    {
        /// <summary>
        /// Moves the scripts (the keys) into the archive folder; false when one can't be moved.
        /// </summary>
        public static bool ArchiveWorkflowScripts(List<KeyValuePair<string, string>> workflows, string libraryPath, ref string archivePath)
        {
            try
            {
                foreach (KeyValuePair<string, string> workflow in workflows)
                {
                    MoveToArchive(workflow.Key, libraryPath, ref archivePath);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Moves the library's empty files into the archive folder and lists their names.
        /// </summary>
        public static void ArchiveFiles(string libraryPath, ref string archivePath, ref List<string> invalidFiles)
        {
            if (!Directory.Exists(libraryPath))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(libraryPath))
            {
                if (new FileInfo(file).Length == 0)
                {
                    MoveToArchive(file, libraryPath, ref archivePath);
                    invalidFiles.Add(Path.GetFileName(file));
                }
            }
        }

        /// <summary>
        /// The archive folder is made under the library on first use and kept in archivePath.
        /// </summary>
        private static void MoveToArchive(string file, string libraryPath, ref string archivePath)
        {
            if (string.IsNullOrEmpty(archivePath))
            {
                archivePath = Path.Combine(libraryPath, "Archive_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture));
            }
            Directory.CreateDirectory(archivePath);
            File.Move(file, Path.Combine(archivePath, Path.GetFileName(file)));
        }
    }

    #endregion

    #region Workflow history

    public enum ExecutionStatus
    {
        Completed,
        Canceled,
    }

    public class WorkflowStatus
    {
        public ExecutionStatus StatusValue { get; set; }
    }

    public class WorkflowItem
    {
        public string WorkflowID { get; set; }

        public string ApplicationID { get; set; }

        public string WorkflowName { get; set; }

        public string WorkflowDisplayName { get; set; }

        public string WorkflowShortName { get; set; }

        public string SchemaVersion { get; set; }

        /// <summary>
        /// Null when the history gives no status.
        /// </summary>
        public WorkflowStatus WorkflowStatus { get; set; }

        public DateTime SubmitDate { get; set; }

        public string DeleteWorkflowParamFile { get; set; }
    }

    public static class DBWorkflowResource
    {
        public const string DBNVColumnName = "WorkflowHistoryFile";
    }

    public interface IWorkflowHistoryDataAccess
    {
        void Initialize(NameValueCollection parameters);

        void RemoveWorkflow(DateTime submitDate);
    }

    /// <summary>
    /// The workflow history is an XML file: &lt;WorkflowHistory&gt; holds one &lt;Workflow/&gt; a run,
    /// with the attributes Name, DisplayName, ShortName, SchemaVersion, Status, SubmitDate,
    /// WorkflowID, ApplicationID and DeleteParamFile.
    /// </summary>
    public class WorkflowHistoryDataAccess : IWorkflowHistoryDataAccess
    {
        private string _historyFile;

        public void Initialize(NameValueCollection parameters)
        {
            _historyFile = parameters[DBWorkflowResource.DBNVColumnName];
        }

        public void RemoveWorkflow(DateTime submitDate)
        {
            XDocument doc = XmlFile.Load(_historyFile);
            if (doc != null)
            {
                doc.Root.Elements("Workflow").Where(w => ParseDate(w) == submitDate).Remove();
                doc.Save(_historyFile);
            }
        }

        internal static IEnumerable<WorkflowItem> ReadItems(string historyFile)
        {
            XDocument doc = XmlFile.Load(historyFile);
            if (doc == null)
            {
                return Enumerable.Empty<WorkflowItem>();
            }
            return doc.Root.Elements("Workflow").Select(w => new WorkflowItem
            {
                WorkflowID = (string)w.Attribute("WorkflowID"),
                ApplicationID = (string)w.Attribute("ApplicationID"),
                WorkflowName = (string)w.Attribute("Name"),
                WorkflowDisplayName = (string)w.Attribute("DisplayName"),
                WorkflowShortName = (string)w.Attribute("ShortName"),
                SchemaVersion = (string)w.Attribute("SchemaVersion"),
                WorkflowStatus = w.Attribute("Status") == null ? null
                    : new WorkflowStatus { StatusValue = (ExecutionStatus)Enum.Parse(typeof(ExecutionStatus), (string)w.Attribute("Status")) },
                SubmitDate = ParseDate(w),
                DeleteWorkflowParamFile = (string)w.Attribute("DeleteParamFile"),
            }).ToList();
        }

        private static DateTime ParseDate(XElement workflow)
        {
            return DateTime.Parse((string)workflow.Attribute("SubmitDate"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }

    #endregion

    #region Cancel job

    public class Job
    {
        public string WorkflowID { get; set; }

        public string AppID { get; set; }

        /// <summary>
        /// The delete-params file that tells the engine what to remove.
        /// </summary>
        public string JobParams { get; set; }
    }

    public class CancelJobEventArgs : EventArgs
    {
        public Job Job { get; set; }
    }

    public delegate void CancelJobStatusChangedHandler(object sender, CancelJobEventArgs jobEventArgs);

    public interface IJobCancelWorkflow
    {
        event CancelJobStatusChangedHandler JobStatusChanged;

        void ExecuteJob(Job job);
    }

    /// <summary>
    /// Plain stand-in for the workflow engine's cancel job, which can't be had here: it runs no
    /// engine and only reports the job it was handed.
    /// </summary>
    public class CancelWorkflowJob : IJobCancelWorkflow
    {
        public event CancelJobStatusChangedHandler JobStatusChanged;

        public void ExecuteJob(Job job)
        {
            CancelJobStatusChangedHandler handler = JobStatusChanged;
            if (handler != null)
            {
                handler(this, new CancelJobEventArgs { Job = job });
            }
        }
    }

    #endregion
}

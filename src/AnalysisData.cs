/*
 * Loads a library folder at startup and serves sorted lists to the analysis setup screens.
 * Workflow scripts become analysis types, their distinct array types become array types, and
 * reference-model and annotation-database files are read from the same folder.
 * InitializeDataContent drives the load: it resets the shared collections, checks each script,
 * files rejected scripts into per-reason lists, writes generated default user settings and picks
 * the most recent saved setting as the default. It then archives rejected files and builds user
 * messages. Afterwards a file watcher on the folder rebuilds the reference-model list on the UI
 * dispatcher and publishes a refresh event.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Linq;
using System.Reflection;
using System.Text;

using Zensaro.Common.Data.Configurations;
using Zensaro.Data.Hdf5;
using Zensaro.AnalysisApplication.AnalysisSetup.Properties;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.CytoIVD.Annotation;
using Zensaro.WorkflowFramework;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using AffxResource = Utilities.AffxResource;

namespace Zensaro.AnalysisApplication.AnalysisSetup
{
    public class AnalysisData : IAnalysisData
    {
        /// <summary>
        /// Reference-model file types that GetRefModelFiles accepts. GetSupportedRefModelVersions
        /// fills it from configuration, and a file whose opened type is not in this list is
        /// skipped.
        /// </summary>
        private List<Hdf5FileType> _refModelFileTypes = new List<Hdf5FileType>();

        /// <summary>
        /// Used here only to resolve the event aggregator when a reference-model change is
        /// published.
        /// </summary>
        private readonly IUnityContainer _container;
        /// <summary>
        /// Library folder saved by InitializeDataContent, because the watcher callbacks get no path
        /// and must reload reference models from here.
        /// </summary>
        private string _libraryPath;

        /// <summary>
        /// Private backing lists that InitializeDataContent clears and refills. The public getters
        /// hand out sorted copies, never these instances.
        /// </summary>
        ObservableCollection<ArrayType> _arrayTypeList = new ObservableCollection<ArrayType>();
        /// <summary>
        /// One entry per accepted workflow script, added by UpdateAnalysisTypeList;
        /// BuildArrayTypeList and CheckUserSettings read it.
        /// </summary>
        ObservableCollection<AnalysisType> _analysisTypeList = new ObservableCollection<AnalysisType>();
        ObservableCollection<RefModelFile> _refModelFileList = new ObservableCollection<RefModelFile>();
        ObservableCollection<AssayType> _preparationType = new ObservableCollection<AssayType>();

        ObservableCollection<AnnotationDatabase> _annotationDatabase = new ObservableCollection<AnnotationDatabase>();

        /// <summary>
        /// Resolved on the first InitializeDataContent call; AddDefaultSettings, GetRefModelFiles
        /// and the load's exception handler write through it.
        /// </summary>
        private Zensaro.Core.Common.ILogger m_Logger = null;

        /// <summary>
        /// Replaced on every InitiateFileWatcher call and null while the library path is empty or
        /// missing.
        /// </summary>
        private FileSystemWatcher _libraryWatcher;
        /// <summary>
        /// Lock taken only around queuing watcher events to the dispatcher.
        /// </summary>
        private readonly object _syncObj = new object();
        /// <summary>
        /// Typed delegate so Dispatcher.BeginInvoke can pass the FileSystemEventArgs on to
        /// NotifyRefModelChanged.
        /// </summary>
        private delegate void NotifyRefModelDelegate(FileSystemEventArgs e);

        public AnalysisData(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The four defaults are reset to null at the start of each load and set by
        /// CheckUserSettings from the newest surviving saved setting.
        /// </summary>
        public string DefaultArrayType { get; set; }

        public string DefaultAnalysisType { get; set; }

        public string DefaultNAVersion { get; set; }

        public string DefaultWorkflowScript { get; set; }

        /// <summary>
        /// Builds a new collection ordered by name, adding an item only if no equal item (by
        /// ArrayType.Equals) is already in it. Changes to the returned collection leave the stored
        /// list untouched.
        /// </summary>
        public ObservableCollection<ArrayType> ArrayTypeCollection()
        {
            ObservableCollection<ArrayType> arrayType = new ObservableCollection<ArrayType>();
            if (_arrayTypeList != null)
            {
                var arrayTypeSorted = _arrayTypeList.OrderBy(a => a.Name);
                foreach (ArrayType a in arrayTypeSorted)
                {
                    if (!arrayType.Contains(a))
                    {
                        arrayType.Add(a);
                    }
                }
            }

            return arrayType;
        }

        /// <summary>
        /// Keeps analysis types whose array type equals the argument by ordinal string comparison,
        /// then orders them by Order and then DisplayName. Scripts without an order get
        /// int.MaxValue, so orders 2, 1 and none list as 1, 2, then the unordered one.
        /// </summary>
        public ObservableCollection<AnalysisType> AnalysisDataCollection(string arrayType)
        {
            ObservableCollection<AnalysisType> analysisList = new ObservableCollection<AnalysisType>();

            if (_analysisTypeList != null)
            {
                var arrayTypeWorkflows = _analysisTypeList.Where(t => t.ArrayType == arrayType)
                    .OrderBy(t => t.Order).ThenBy(t => t.DisplayName);
                AnalysisType[] sortedAnalysisType = arrayTypeWorkflows.ToArray();

                foreach (AnalysisType t in sortedAnalysisType)
                {
                    if (!analysisList.Contains(t))
                    {
                        analysisList.Add(t);
                    }
                }
            }

            return analysisList;
        }

        /// <summary>
        /// Same copy-and-dedupe pattern over all reference models, ordered by the display name
        /// built in GetRefModelFiles, which includes any target prep type text.
        /// </summary>
        public ObservableCollection<RefModelFile> RefModelFileCollection()
        {
            ObservableCollection<RefModelFile> refModelFileCollection = new ObservableCollection<RefModelFile>();
            if (_refModelFileList != null)
            {
                foreach (var e in _refModelFileList.OrderBy(m=>m.Name))
                {
                    if (!refModelFileCollection.Contains(e))
                    {
                        refModelFileCollection.Add(e);
                    }
                }
            }

            return refModelFileCollection;
        }

        /// <summary>
        /// Annotation databases ordered by file name, deduplicated the same way as the other
        /// getters.
        /// </summary>
        public ObservableCollection<AnnotationDatabase> AnnotationDatabaseCollection()
        {
            ObservableCollection<AnnotationDatabase> annotationDbCollection = new ObservableCollection<AnnotationDatabase>();

            if (_annotationDatabase != null)
            {
                var annotationDbSorted = _annotationDatabase.OrderBy(a => a.Name);
                foreach (AnnotationDatabase a in annotationDbSorted)
                {
                    if (!annotationDbCollection.Contains(a))
                    {
                        annotationDbCollection.Add(a);
                    }
                }
            }

            return annotationDbCollection;
        }

        /// <summary>
        /// Compares the script's schema version with each supported version until one reports OK.
        /// If none does, the status of the last comparison chooses which caller-owned list gets the
        /// (script path, display name) pair. Returns true only for OK.
        /// </summary>
        public bool VerifySchemaVersion(List<string> awVersions, bool pointVersionOk, WorkflowDBInformation dbInfo,
            ref List<KeyValuePair<string, string>> schemaTooNew, ref List<KeyValuePair<string, string>> schemaTooOld, ref List<KeyValuePair<string, string>> badDbInfoError,
            string workflowScript)
        {
            // A version that isn't a valid number goes straight to the bad-info list without any
            // comparison.
            if (!UtilitiesHelper.NumberIsValid(dbInfo.SchemaVersion))
            {
                badDbInfoError.Add(new KeyValuePair<string, string>(workflowScript, dbInfo.DisplayName));
                return false;
            }

            // Starts as Unknown, so an empty awVersions list falls through to the default branch
            // and the script is reported as bad.
            UtilitiesHelper.VersionStatus status = UtilitiesHelper.VersionStatus.Unknown;

            // Only the last status survives the loop, so when no version matches, the order of
            // awVersions decides whether the script is reported as too old or too new.
            foreach (string awVersion in awVersions)
            {
                status = UtilitiesHelper.CompareSchemaVersion(awVersion, dbInfo.SchemaVersion, pointVersionOk);
                if (status == UtilitiesHelper.VersionStatus.OK)
                {
                    break;
                }
            }

            switch (status)
            {
                case UtilitiesHelper.VersionStatus.OK:
                    return true;

                case UtilitiesHelper.VersionStatus.TooOld:
                    schemaTooOld.Add(new KeyValuePair<string, string>(workflowScript, dbInfo.DisplayName));
                    return false;

                // A schema that is too new is recorded, and InitializeDataContent later archives
                // it and reports it.
                case UtilitiesHelper.VersionStatus.TooNew:
                    schemaTooNew.Add(new KeyValuePair<string, string>(workflowScript, dbInfo.DisplayName));
                    return false;

                default:
                    badDbInfoError.Add(new KeyValuePair<string, string>(workflowScript, dbInfo.DisplayName));
                    return false;
            }
        }

        /// <summary>
        /// A workflow counts as supported when the DI container resolves a creation manager
        /// registered under the analysis-type name. Any exception from that resolution counts as
        /// unsupported.
        /// </summary>
        private bool WorkflowSupported(string analysisType)
        {
            try
            {
                DIContainer.Resolve<IWorkflowCreationManager>(analysisType);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the download-help text from the given configuration file; the result may be empty.
        /// </summary>
        public string GetNetAffxDownloadMsg(string configFile)
        {
            IConfigurationAccess cfg = ConfigurationAccess.GetConfigurationInstance(configFile, false);
            return cfg.GetValue(AffxResource.ConfigNetAffxDownloadInfo);
        }

        /// <summary>
        /// Builds the empty-library message: the library-empty text, then the configured download
        /// info, or the default message when the configuration gives none.
        /// </summary>
        public string FormatGetLibFilesMsg(string awVersion, string configDB)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format(AffxResource.LibraryFileIsEmpty));

            string downloadInfo = GetNetAffxDownloadMsg(configDB);
            if (string.IsNullOrEmpty(downloadInfo))
            {
                downloadInfo = AffxResource.DefaultGetLibFilesMessage;
            }

            // "\n\r" is the line separator used by every message built in this class.
            sb.Append("\n\r" + downloadInfo);

            return sb.ToString();
        }

        /// <summary>
        /// Adds one accepted script as an analysis type or records it as a duplicate. The sort
        /// order comes from the script's "order" default, read case-insensitively. Only the first
        /// such key counts.
        /// </summary>
        public void UpdateAnalysisTypeList(string workflowdb, WorkflowDBInformation dbInfo, List<KeyValuePair<string, string>> defaults, 
            ref Dictionary<string, KeyValuePair<string, string>> duplicates)
        {
            int i; AnalysisType item;
            for (i = 0; i < _analysisTypeList.Count; i++)
            {
                item = _analysisTypeList[i];
                // A second script with the same array type and display name removes the first
                // entry and is not added itself. Both files go to duplicates and are archived
                // later. A third copy with the same name would no longer find a match and would be
                // added. A pair whose display name is already listed under another array type is
                // listed with its array type.
                if ((item.ArrayType == dbInfo.ArrayType) && (item.DisplayName == dbInfo.DisplayName))
                {
                    // Duplicate keys are display names. When a name is already a key, the array
                    // type is appended so Dictionary.Add doesn't throw. For example, if "Cyto" is
                    // already a key, a second collision on array type "X" is stored as "Cyto (X)".
                    // The value pairs the listed script's path with the new one's.
                    string name = duplicates.ContainsKey(dbInfo.DisplayName) ? dbInfo.DisplayName + " (" + dbInfo.ArrayType + ")" : dbInfo.DisplayName;
                    duplicates.Add(name, new KeyValuePair<string, string>(item.DbName, workflowdb));
                    // RemoveAt inside the loop is harmless because the method returns at once.
                    _analysisTypeList.RemoveAt(i);
                    return;
                }
            }

            // Order 0 means no order. A missing key, an unparseable value such as "abc" (TryParse
            // leaves 0) or a literal 0 all end up as int.MaxValue, which sorts last.
            int order = 0;
            foreach (var t in defaults)
            {
                // The key match ignores case, here and in AddDefaultSettings.
                if (t.Key.ToLower() == "order")
                {
                    int.TryParse(t.Value, out order);
                    break;
                }
            }

            if (order == 0)
            {
                order = int.MaxValue;
            }

            AnalysisType analysisType = new AnalysisType
            {
                ArrayType = dbInfo.ArrayType,
                NAVersion = dbInfo.NAVersion,
                Name = dbInfo.DisplayName,
                Value = dbInfo.AnalysisType,
                DisplayName = dbInfo.DisplayName,
                DbName = workflowdb,
                Order = order,
            };

            _analysisTypeList.Add(analysisType);
        }

        /// <summary>
        /// Collects distinct array types in order of first appearance among the analysis types and
        /// appends them without clearing. InitializeDataContent clears _arrayTypeList first, so the
        /// call must come after the scan and once per load.
        /// </summary>
        private void BuildArrayTypeList()
        {
            List<String> archs = new List<string>();
            for (int i = 0; i < _analysisTypeList.Count; i++)
            {
                AnalysisType item = _analysisTypeList[i];
                if (!archs.Contains(item.ArrayType))
                {
                    archs.Add(item.ArrayType);
                }
            }

            foreach (var arch in archs)
            {
                _arrayTypeList.Add(new ArrayType
                {
                    Name = arch,
                    Value = arch,
                });
            }
        }

        /// <summary>
        /// The steps run in a fixed order: reset state, read supported schema versions, scan
        /// scripts, write new defaults, build array types, check saved settings, archive rejected
        /// files and report them, load reference models and annotation databases, then start the
        /// watcher. Errors go to errorMessageList. IsAppClose becomes true only on a schema-config
        /// read failure or an exception.
        /// </summary>
        public void InitializeDataContent(string userSettingsFilePath, string callerSystemConfig,
                                          string analysisappConfig, string libraryPath, ref bool IsAppClose, ref IList<string> errorMessageList)
        {
            // Saved for the watcher callbacks, which reload reference models from this path.
            _libraryPath = libraryPath;
            IsAppClose = false;

            // A null list is replaced, and because the parameter is ref the caller receives the
            // new list.
            if (errorMessageList == null)
            {
                errorMessageList = new List<string>();
            }
            DBWorkflowDataAccess dataAccess = new DBWorkflowDataAccess();

            // Read outside the try block, so a failure opening this configuration is not handled
            // by the catch below.
            IConfigurationAccess hdCfg = ConfigurationAccess.GetConfigurationInstance(callerSystemConfig, false);
            string configIntendedUseKey = hdCfg.GetValue(AffxResource.ConfigIntendedUseKey);

            // Each list holds (script path, display name) pairs for one rejection reason. They are
            // archived and reported only after the whole folder is scanned.
            List<KeyValuePair<string, string>> badSchema = new List<KeyValuePair<string, string>>();
            List<KeyValuePair<string, string>> schemaTooNew = new List<KeyValuePair<string, string>>();
            List<KeyValuePair<string, string>> schemaTooOld = new List<KeyValuePair<string, string>>();
            List<KeyValuePair<string, string>> intendedUseNotEqual = new List<KeyValuePair<string, string>>();
            List<KeyValuePair<string, string>> badWorkflowScriptFiles = new List<KeyValuePair<string, string>>();
            List<KeyValuePair<string, string>> notSupportedScriptFiles = new List<KeyValuePair<string, string>>();
            // Keyed by display name, with the two colliding script paths as the value; filled by
            // UpdateAnalysisTypeList.
            Dictionary<string, KeyValuePair<string, string>> duplicatesExist = new Dictionary<string, KeyValuePair<string, string>>();

            // Cleared so that a reload that finds no valid saved setting leaves the defaults null
            // instead of keeping old values.
            DefaultArrayType = null;
            DefaultAnalysisType = null;
            DefaultNAVersion = null;
            DefaultWorkflowScript = null;

            _arrayTypeList.Clear();
            _analysisTypeList.Clear();
            _refModelFileList.Clear();
            _preparationType.Clear();

            _annotationDatabase.Clear();
            // Generated default settings collect here during the scan and are written in one pass
            // afterwards.
            List<UserSetting> newWorkflows = new List<UserSetting>();

            try
            {
                if (object.Equals(m_Logger, null))
                {
                    m_Logger = DIContainer.Resolve<Zensaro.Core.Common.ILogger>(AffxResource.TextLoggerKey);
                }

                // The configured extension is used as the pattern "*." plus extension when listing
                // scripts.
                string affyWorkflowFileExtName = GetWorkflowScriptExtensionName(callerSystemConfig);

                // Get valid schema numbers from analysisapplication.setting.config file
                List<string> awVersions = new List<string>();
                bool pointVersionOk = true;
                // If the supported versions can't be read, the app is marked to close before any
                // file is scanned.
                if (!WorkflowUtilities.GetSupportedSchemaVersion(analysisappConfig, callerSystemConfig, ref awVersions, ref pointVersionOk))
                {
                    errorMessageList.Add(string.Format(AffxResource.FileReadError + " ", analysisappConfig) + AffxResource.SoftwareCantRun);
                    IsAppClose = true;
                    return;
                }

                // Scans the library folder only, without subfolders. A missing folder is created
                // and yields null, which takes the empty-library path below.
                IEnumerable<string> validfilepaths = GetAllFilesByFolder(libraryPath, affyWorkflowFileExtName, false);
                string savedSettingsPath = string.Empty;
                // Runs before the scan so the settings file has been checked before
                // AddDefaultSettings reads it; the message it returns is not used.
                InitUserSettingsFile(userSettingsFilePath, ref savedSettingsPath);

                if (validfilepaths != null)
                {
                    WorkflowDBInformation dbInfo = new WorkflowDBInformation();
                    foreach (string workflowdb in validfilepaths)
                    {
                        // A fresh object per script, so fields read from a previous script can't
                        // carry over.
                        dbInfo = new WorkflowDBInformation();
                        // The checks run in a fixed order: required fields, schema version,
                        // intended use, then workflow support. The first failing check decides the
                        // one list a script is reported in.
                        dataAccess.GetWorkflowTemplateInformation(workflowdb, ref dbInfo, false);

                        // Check for bad database information
                        if (string.IsNullOrEmpty(dbInfo.ArrayType)
                            || string.IsNullOrEmpty(dbInfo.AnalysisType)
                            || string.IsNullOrEmpty(dbInfo.DisplayName))
                        {
                            string name = string.Empty;
                            if (string.IsNullOrEmpty(dbInfo.DisplayName))
                            {
                                // Placeholder shown in the bad-script message when the script has
                                // no display name.
                                name = "Not Available";
                            }
                            else
                            {
                                name = dbInfo.DisplayName;
                            }

                            badWorkflowScriptFiles.Add(new KeyValuePair<string, string>(workflowdb, name));
                            continue;
                        }
                        else if (!VerifySchemaVersion(awVersions, pointVersionOk, dbInfo, ref schemaTooNew, ref schemaTooOld, ref badWorkflowScriptFiles, workflowdb))
                        {
                            // VerifySchemaVersion has already put the script into the too-new,
                            // too-old or bad list, so it is only skipped here.
                            continue;
                        }
                        else if (!configIntendedUseKey.Equals(dbInfo.IntendedUse))
                        {
                            // IntendedUse value not equal
                            intendedUseNotEqual.Add(new KeyValuePair<string, string>(workflowdb, dbInfo.DisplayName));
                            // The intended-use comparison is an ordinal, case-sensitive string
                            // match against the value from the caller's system configuration.
                            continue;
                        }
                        else if (!WorkflowSupported(dbInfo.AnalysisType))
                        {
                            // workflow unsupported
                            notSupportedScriptFiles.Add(new KeyValuePair<string, string>(workflowdb, dbInfo.DisplayName));
                            continue;
                        }

                        // The script's defaults are read here for the sort order;
                        // AddDefaultSettings reads them again for the settings values.
                        List<KeyValuePair<string, string>> defaults = dataAccess.GetWorkflowDefaults(workflowdb);
                        UpdateAnalysisTypeList(workflowdb, dbInfo, defaults, ref duplicatesExist);
                        // Runs for every script that passes the checks, including one that
                        // UpdateAnalysisTypeList has just recorded as a duplicate.
                        AddDefaultSettings(workflowdb, dbInfo, userSettingsFilePath, dataAccess, ref newWorkflows, libraryPath);
                    }
                }

                // An empty folder or no accepted script shows the get-library-files message, but
                // the app keeps running.
                if ((validfilepaths == null || validfilepaths.Count() == 0)
                    || _analysisTypeList.Count == 0)
                {
                    IsAppClose = false;
                    // Joins the supported versions with ", ", so "3" and "4" become "3, 4". It
                    // reads awVersions[0], so it relies on the config read above having returned
                    // at least one version.
                    string arrayVersion = awVersions[0];
                    int cnt = 1;
                    while (awVersions.Count > cnt)
                    {
                        arrayVersion += ", " + awVersions[cnt++];
                    }

                    errorMessageList.Add(FormatGetLibFilesMsg(arrayVersion, callerSystemConfig));
                }

                // New defaults are written before CheckUserSettings runs, so they can compete when
                // it picks the most recent setting.
                if (newWorkflows.Count > 0)
                {
                    AddNewWorkflowsToSavedSettings(newWorkflows, userSettingsFilePath);
                }

                // Must follow the scan, because array types are derived from the accepted analysis
                // types.
                BuildArrayTypeList();

                List<string> alreadySavedSetting = new List<string>();
                string settingNotInPath = string.Empty;
                // Skipped when nothing was accepted. The defaults then stay null, no
                // missing-setting notice is built and no script in the messages gets a star.
                if (_analysisTypeList.Count() > 0)
                {
                    CheckUserSettings(userSettingsFilePath, libraryPath, ref alreadySavedSetting, ref settingNotInPath);
                }

                // The same archiveLocation variable is passed by ref to every archive call below.
                string archiveLocation = string.Empty;
                string archivepath = string.Empty;
                // Each non-empty rejection list is archived, then reported with the resource text,
                // the archive result and the scripts. A star marks any script named by a saved
                // user setting.
                if (badWorkflowScriptFiles.Count > 0)
                {
                    archivepath = ArchiveWorkflowFiles(badWorkflowScriptFiles, libraryPath, ref archiveLocation);
                    errorMessageList.Add(FormatMessage(AffxResource.ScriptFilesReadErr + archivepath, badWorkflowScriptFiles, alreadySavedSetting));
                }
                if (schemaTooOld.Count > 0)
                {
                    archivepath = ArchiveWorkflowFiles(schemaTooOld, libraryPath, ref archiveLocation);
                    errorMessageList.Add(FormatMessage(AffxResource.WorkflowScriptVersionTooOld + archivepath, schemaTooOld, alreadySavedSetting));
                }
                if (schemaTooNew.Count > 0)
                {
                    archivepath = ArchiveWorkflowFiles(schemaTooNew, libraryPath, ref archiveLocation);
                    errorMessageList.Add(FormatMessage(AffxResource.WorkflowScriptVersionTooNew + archivepath, schemaTooNew, alreadySavedSetting));
                }
                if (intendedUseNotEqual.Count > 0)
                {
                    archivepath = ArchiveWorkflowFiles(intendedUseNotEqual, libraryPath, ref archiveLocation);
                    errorMessageList.Add(FormatMessage(AffxResource.IntendedUseValueNotEqual + archivepath, intendedUseNotEqual, alreadySavedSetting));
                }

                // Check if the Library files have been archived
                archivepath = ArchiveLibraryFiles(libraryPath, ref archiveLocation);
                // ArchiveLibraryFiles returns an empty string when it moved nothing, so no message
                // is added in that case.
                if (!string.IsNullOrEmpty(archivepath))
                {
                    errorMessageList.Add(archivepath);
                }

                if (duplicatesExist.Count > 0)
                {
                    // Each duplicate entry becomes two archive pairs, so both colliding files are
                    // archived under the same display-name key.
                    List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
                    foreach (string name in duplicatesExist.Keys)
                    {
                        KeyValuePair<string, string> dupVal = duplicatesExist[name];
                        pairs.Add(new KeyValuePair<string, string>(dupVal.Key, name));
                        pairs.Add(new KeyValuePair<string, string>(dupVal.Value, name));
                    }

                    archivepath = ArchiveWorkflowFiles(pairs, libraryPath, ref archiveLocation);
                    // The dictionary overload of FormatMessage lists both paths on one line per
                    // display name.
                    errorMessageList.Add(FormatMessage(AffxResource.DuplicateWorkflowScripts+archivepath, duplicatesExist, alreadySavedSetting));
                }

                if (notSupportedScriptFiles.Count > 0)
                {
                    archivepath = ArchiveWorkflowFiles(notSupportedScriptFiles, libraryPath, ref archiveLocation);
                    errorMessageList.Add(FormatMessage(AffxResource.WorkflowsNotSupported + archivepath, notSupportedScriptFiles, alreadySavedSetting));
                }

                if (!string.IsNullOrEmpty(settingNotInPath))
                {
                    // settingNotInPath holds the comma-separated script names of deleted user
                    // settings, built by CheckUserSettings.
                    errorMessageList.Add(string.Format(AffxResource.MissingSavedUserSettings, settingNotInPath));
                }

                // Reference models and annotation databases are loaded only when at least one
                // script file exists, whether or not it was accepted.
                if (validfilepaths != null && validfilepaths.Any())
                {
                    GetSupportedRefModelVersions(hdCfg);
                    GetRefModelFiles(libraryPath, ref errorMessageList);
                    GetAnnotationDatabase(libraryPath);
                }

                // The watcher starts even when the folder held no scripts, as long as the folder
                // exists.
                InitiateFileWatcher(libraryPath);
            }
            catch (Exception ex)
            {
                // Any exception logs a fatal entry, marks the app to close and replaces every
                // message gathered so far with a single one.
                string message = string.Format(AffxResource.LogFormat, MethodBase.GetCurrentMethod().Name,
                    ex.Message, ex.Source, ex.StackTrace);
                m_Logger.Write(message, Zensaro.Core.Common.Category.GeneralPurpose, Zensaro.Core.Common.Severity.FatalError);
                IsAppClose = true;
                errorMessageList.Clear();
                errorMessageList.Add(AffxResource.ExceptionInitializingData + AffxResource.SoftwareCantRun);
            }
        }

        #region Library files and workflow files archive

        /// <summary>
        /// Passes the library folder to FileArchive. When files were moved it returns a message
        /// naming the archive folder and the files separated by commas; otherwise it returns an
        /// empty string.
        /// </summary>
        private string ArchiveLibraryFiles(string libraryPath, ref string archivePath)
        {
            List<string> invalidfilepaths = new List<string>();

            FileArchive.ArchiveFiles(libraryPath, ref archivePath, ref invalidfilepaths);

            if (invalidfilepaths.Count > 0)
            {
                string msg = string.Format("The following files have been archived in the folder {0}: \n\r", archivePath) + String.Join(",", invalidfilepaths);
                return msg;
            }
            return string.Empty;
        }

        /// <summary>
        /// The returned text has a leading space because it is appended straight after a resource
        /// message.
        /// </summary>
        private string ArchiveWorkflowFiles(List<KeyValuePair<string, string>> workflows, string libraryPath, ref string archivePath)
        {
            if ((FileArchive.ArchiveWorkflowScripts(workflows, libraryPath, ref archivePath)))
            {
                return " The workflows have been archived in the folder " + archivePath;
            }
            else
            {
                return " A problem was detected with archiving these workflows.";
            }
        }

        #endregion

        #region Ref model file changed

        /// <summary>
        /// Removes any previous watcher, unsubscribing before Dispose so repeated loads don't stack
        /// handlers. The new watcher covers only the top library folder with the resource filter
        /// and reacts to renames, changes and deletions.
        /// </summary>
        private void InitiateFileWatcher(string libraryPath)
        {
            if (_libraryWatcher != null)
            {
                _libraryWatcher.Renamed -= OnRefModelFilesChanged;
                _libraryWatcher.Changed -= OnRefModelFilesChanged;
                _libraryWatcher.Deleted -= OnRefModelFilesChanged;
                _libraryWatcher.Dispose();
                _libraryWatcher = null;
            }

            // No watcher is created for an empty or missing path, and _libraryWatcher then stays
            // null.
            if (!string.IsNullOrWhiteSpace(libraryPath) && Directory.Exists(libraryPath))
            {
                _libraryWatcher = new FileSystemWatcher();
                _libraryWatcher.Path = libraryPath;

                _libraryWatcher.Filter = AffxResource.RefModelFilter;
                _libraryWatcher.Renamed += OnRefModelFilesChanged;
                _libraryWatcher.Changed += OnRefModelFilesChanged;
                _libraryWatcher.Deleted += OnRefModelFilesChanged;

                _libraryWatcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Runs on a watcher thread and queues the work on the WPF dispatcher, so the list rebuild
        /// and event publish happen on the UI thread. Without a current Application the event is
        /// dropped.
        /// </summary>
        void OnRefModelFilesChanged(object sender, FileSystemEventArgs e)
        {
            if (Application.Current != null)
            {
                // The lock covers only the queuing call; NotifyRefModelChanged runs later on the
                // dispatcher, outside the lock.
                lock (_syncObj)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new NotifyRefModelDelegate(NotifyRefModelChanged), e);
                }
            }
        }

        /// <summary>
        /// Acts only when the changed file's name, which for a rename is the new name, ends with
        /// the reference-model extension (case-insensitive) and a library path is known. Error
        /// messages from the reload are discarded.
        /// </summary>
        private void NotifyRefModelChanged(FileSystemEventArgs e)
        {
            IList<string> errorMessageList = new List<string>();
            if (!string.IsNullOrEmpty(e.Name) &&
                e.Name.EndsWith(AffxResource.RefModelExt, StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrEmpty(_libraryPath))
            {
                // The whole reference-model list is rebuilt, not just the entry for the changed
                // file.
                GetRefModelFiles(_libraryPath, ref errorMessageList);

                IEventAggregator events = _container.Resolve<IEventAggregator>();
                // Subscribers get the full path of the file that triggered the refresh.
                events.GetEvent<RefModelFileRefreshEvent>().Publish(e.FullPath);
            }
        }

        #endregion

        /// <summary>
        /// Walks the saved settings. It deletes any whose script file is gone and lists the
        /// user-made ones among them. It also records user-made ones whose script exists but was
        /// not accepted, and takes the latest submit time as the default.
        /// </summary>
        private void CheckUserSettings(string userSettingsFilePath, string libraryPath,
            ref List<string> settingNotInAnalysisList, ref string settingNotInPath)
        {
            // MinValue serves as the "nothing found yet" marker tested after the loop.
            UserSetting recentSetting = new UserSetting();
            recentSetting.SubmitTime = DateTime.MinValue;
            recentSetting.WorkflowScript = string.Empty;

            string fullPath = string.Empty;
            List<UserSetting> savedSettings = null;

            using (IUserSettingIO userSettingIo = new UserSettingSupportXML())
            {
                userSettingIo.ConfigurationFile = userSettingsFilePath;

                savedSettings = userSettingIo.GetUserSettingData();
                if (savedSettings == null)
                {
                    // User Settings file is either empty or User Settings XML file not exist or invalid.
                    // File is healed in Initialize function call.
                    return;
                }

                foreach (var s in savedSettings)
                {
                    // Saved settings store the script's file name only, so the library path is
                    // prepended.
                    fullPath = Path.Combine(libraryPath, s.WorkflowScript);
                    if (!File.Exists(fullPath))
                    {
                        // Remove the bad script. User has somehow modified the files in the library folder. Do not want to archive and 
                        // cause the default to become the oldest supported version. 
                        DateTime submitTime = s.SubmitTime;
                        // Generated defaults carry year 1 (see AddDefaultSettings), so the 2008
                        // cutoff separates them from settings a user submitted.
                        if (submitTime.Year <= 2008)
                        {
                            // This is the default saved user setting. Don't tell the user about it. 
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(settingNotInPath))
                            {
                                settingNotInPath += ", ";
                            }

                            settingNotInPath += s.WorkflowScript;
                        }

                        // Both kinds of setting are deleted, and continue keeps a deleted setting
                        // from becoming the default.
                        userSettingIo.DeleteUserSetting(s.ArrayType, s.WorkflowScript);
                        continue;
                    }

                    // Check if Saved User Setting contains info about scripts removed from library.
                    if (s.SubmitTime.Year > 2008 && !_analysisTypeList.Any(p => p.DbName.Equals(fullPath)))
                    {
                        // Only user settings are checked here. DbName holds the full path from the
                        // folder scan, compared with ordinal Equals. Names recorded here get a
                        // star in the rejection messages.
                        settingNotInAnalysisList.Add(s.WorkflowScript);
                    }

                    // Generated defaults compete too, but any user setting has a later year and
                    // wins. With strict >, a tie keeps the earlier entry. For example, orders 1
                    // and 5 give 3:59 and 3:55, so order 1 becomes the default.
                    if (s.SubmitTime > recentSetting.SubmitTime)
                    {
                        recentSetting = s;
                    }
                }
            }

            // Find the most recent, valid saved setting
            if (recentSetting.SubmitTime != DateTime.MinValue)
            {
                // The defaults stay null when no setting survived. The NA version is read from the
                // script file itself, not from the saved setting.
                DefaultArrayType = recentSetting.ArrayType;
                DefaultAnalysisType = recentSetting.AnalysisType;
                DefaultWorkflowScript = recentSetting.WorkflowScript;
                DefaultNAVersion = UtilitiesHelper.GetNAVersion(Path.Combine(libraryPath, recentSetting.WorkflowScript));
            }
        }

        /// <summary>
        /// Has the settings reader check the file, and per the comment in CheckUserSettings repair
        /// it, before other code reads it. The message is returned through msg.
        /// </summary>
        private void InitUserSettingsFile(string userSettingsFilePath, ref string msg)
        {
            using (IUserSettingIO userSettings = new UserSettingSupportXML())
            {
                userSettings.ConfigurationFile = userSettingsFilePath;
                userSettings.FileIsValid(ref msg);
            }
        }

        /// <summary>
        /// add the default setting either a) if no saved setting exists for array, OR b) the saved setting script doesn't exist.
        /// </summary>
        private void AddDefaultSettings(string workflowName, WorkflowDBInformation dbInfo, string userSettingsFilePath,
            DBWorkflowDataAccess dataAccess, ref List<UserSetting> newWorkflows, string libPath)
        {
            // add default setting
            try
            {
                // Returns early when a setting for this array type and script file name already
                // exists, so a saved setting is never overwritten.
                List<UserSetting> savedSettings = null;
                UserSetting match;

                using (IUserSettingIO userSettingIo = new UserSettingSupportXML())
                {
                    userSettingIo.ConfigurationFile = userSettingsFilePath;
                    savedSettings = userSettingIo.GetUserSettingData();
                    if (savedSettings != null)
                    {
                        match = userSettingIo.GetSettingsForArrayAndWorkflow(dbInfo.ArrayType, Path.GetFileName(workflowName));
                        if (match != null)
                        {
                            return;
                        }
                    }
                }

                List<KeyValuePair<string, string>> defaults = dataAccess.GetWorkflowDefaults(workflowName);

                // Defaults holding only an order key give no setting values, so no default setting
                // is generated.
                if (defaults.Count == 1)
                {
                    if (defaults[0].Key.ToLower() == "order")
                    {
                        return;
                    }
                }

                // Scripts with no defaults at all are skipped as well.
                if (defaults.Count > 0)
                {
                    int order = 0;
                    using (UserSettingSupportXML userSettings = new UserSettingSupportXML())
                    {
                        List<KeyValuePair<string, string>> settingsValues = new List<KeyValuePair<string, string>>();

                        // The first value records the script's file name; the other defaults
                        // follow in script order.
                        settingsValues.Add(new KeyValuePair<string, string>("WorkflowDbName", Path.GetFileName(workflowName)));
                        foreach (var d in defaults)
                        {
                            if (d.Key.ToLower() == "order")
                            {
                                // The order value is used only for the submit time below and is
                                // not stored as a setting.
                                int.TryParse(d.Value, out order);
                            }
                            else if (string.IsNullOrEmpty(Path.GetDirectoryName(d.Value)))
                            {
                                // no directory to file
                                settingsValues.Add(new KeyValuePair<string, string>(d.Key, Path.Combine(libPath, d.Value)));
                            }
                            else
                            {
                                // Values that include a directory are kept as given. Bare file
                                // names, handled above, are resolved against the library path, so
                                // "x.ref" becomes libPath\x.ref.
                                settingsValues.Add(new KeyValuePair<string, string>(d.Key, d.Value));
                            }
                        }

                        // Maps the workflow's order onto a submit time just after
                        // DateTime.MinValue, so lower orders look more recent. For example, order
                        // 10 gives 230 minutes, which is 3 h 50 min, and order 0 gives 4 h. The
                        // year stays 1, which is why CheckUserSettings treats any year up to 2008
                        // as a generated default. An order above 240 gives no minutes, as 240 does.
                        int minutes = Math.Max(0, 240 - order);
                        int hours = minutes / 60;
                        minutes = minutes % 60;
                        TimeSpan ts = new TimeSpan(hours, minutes, 0);

                        UserSetting newParams = new UserSetting
                        {
                            ArrayType = dbInfo.ArrayType,
                            WorkflowScript = Path.GetFileName(workflowName),
                            AnalysisType = dbInfo.AnalysisType,
                            SubmitTime = DateTime.MinValue.Add(ts),
                        };
                        newParams.Settings = settingsValues;

                        // Collected only; AddNewWorkflowsToSavedSettings writes these after the
                        // scan.
                        newWorkflows.Add(newParams);
                    }
                }
            }
            catch (Exception)
            {
                // A failure here is logged as a warning and the script stays loaded, just without
                // a generated default.
                m_Logger.Write("Unable to add default settings for " + workflowName, Zensaro.Core.Common.Category.General, Zensaro.Core.Common.Severity.Warning);
            }
        }

        /// <summary>
        /// Adds new workflows to the saved user settings.
        /// </summary>
        private void AddNewWorkflowsToSavedSettings(List<UserSetting> newWorkflows, string userSettingsFilePath)
        {
            // One SetParameters call per new setting, all against the same settings file.
            using (UserSettingSupportXML userSettings = new UserSettingSupportXML())
            {
                foreach (UserSetting s in newWorkflows)
                {
                    userSettings.ConfigurationFile = userSettingsFilePath;
                    userSettings.SetParameters(s);
                }
            }
        }

        /// <summary>
        /// Get all workflow scripts.
        /// </summary>
        private IEnumerable<string> GetWorkflowScripTemplates(string arrayFileExtension, 
            string libraryPath, string fileFilter)
        {
            IEnumerable<string> arrayTypes = null;
            IList<string> workFlowScirptTemplates = new List<string>();
            if (!string.IsNullOrEmpty(arrayFileExtension))
            {
                arrayTypes = GetAllFilesByFolder(libraryPath, arrayFileExtension, false);
            }

            if (arrayTypes != null)
            {
                foreach (string s in arrayTypes)
                {
                    string filename = Path.GetFileName(s);
                    // Strips the array-info extension and its dot to get a base name. For
                    // "ABC.arr" with extension "arr", LastIndexOf gives 4, and Substring(0, 3)
                    // gives "ABC".
                    if (filename != null) workFlowScirptTemplates.Add(filename.Substring(0, filename.LastIndexOf(arrayFileExtension) - 1));
                }
            }

            // Returns every filter-matched file whose name contains any of the base names.
            return GetAllFilesByArrayTypeAndFilter(libraryPath, fileFilter, workFlowScirptTemplates, false);
        }

        /// <summary>
        /// Each static helper opens the given configuration and returns the value of one key.
        /// </summary>
        public static string GetWorkflowScriptExtensionName(string chasSystemConfigurationFullName)
        {
            IConfigurationAccess cfg = ConfigurationAccess.GetConfigurationInstance(chasSystemConfigurationFullName, false);
            return cfg.GetValue(AffxResource.WorkflowScriptFileExtName);
        }

        public static string GetConfigIntendedUseKey(string chasSystemConfigurationFullName)
        {
            IConfigurationAccess cfg = ConfigurationAccess.GetConfigurationInstance(chasSystemConfigurationFullName, false);
            return cfg.GetValue(AffxResource.ConfigIntendedUseKey);
        }

        public static string GetArraryInfoFileExtension(string chasSystemConfigurationFullname)
        {
            IConfigurationAccess cfg = ConfigurationAccess.GetConfigurationInstance(chasSystemConfigurationFullname, false);
            return cfg.GetValue(AffxResource.ConfigArrayInfoFileExtensionKey);
        }

        /// <summary>
        /// For each base name the folder is listed again, keeping files whose names contain it. A
        /// file matching two base names appears twice, and a null arrayTypes gives null.
        /// </summary>
        private IEnumerable<string> GetAllFilesByArrayTypeAndFilter(string libraryPath, string fileFilter, IEnumerable<string> arrayTypes, bool isContainSubFolder)
        {
            if (arrayTypes != null)
            {
                return arrayTypes.SelectMany(type => GetAllFilesByFolder(libraryPath, fileFilter, isContainSubFolder).Where(f =>
                {
                    string fileName = Path.GetFileName(f);
                    return type != null && fileName != null && fileName.Contains(type);
                })).ToList();
            }
            return null;
        }

        /// <summary>
        /// Returns null for an empty folder name, or for a missing folder, which is created here
        /// with errors ignored. Otherwise it returns files matching "*." plus the filter, adding
        /// subfolder results recursively when asked.
        /// </summary>
        private IEnumerable<string> GetAllFilesByFolder(string folderName, string fileFilter, bool isContainSubFolder)
        {
            IList<string> filesFound = null;
            if (!string.IsNullOrEmpty(folderName))
            {
                if (!Directory.Exists(folderName))
                {
                    try
                    {
                        Directory.CreateDirectory(folderName);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Only get the files (such as workflow.db) in this folder.
                    string[] files = Directory.GetFiles(folderName, "*." + fileFilter);
                    filesFound = files.ToList();

                    if (isContainSubFolder)
                    {
                        // Get the files in the subfolders recursively.
                        string[] folders = Directory.GetDirectories(folderName);
                        foreach (string f in folders)
                        {
                            IEnumerable<string> filesInSubFolder = GetAllFilesByFolder(f, fileFilter, isContainSubFolder);
                            if (filesInSubFolder != null)
                            {
                                foreach (string s in filesInSubFolder)
                                {
                                    filesFound.Add(s);
                                }
                            }
                        }
                    }
                }
            }

            return filesFound;
        }

        #region Ref model file
        /// <summary>
        /// Get ref model files based on the library path.
        /// </summary>
        public void GetRefModelFiles(string libraryPath, ref IList<string> errorMsg)
        {
            string invalidId = string.Empty;
            // The file name is upper-cased before the comparison, so these extensions are matched
            // against upper-case text.
            string[] filesFound = (from f in Directory.GetFiles(libraryPath) 
                                  let f2=Path.GetFileName(f)
                                  where f2 != null && (f2.ToUpper().EndsWith(AffxResource.RefModelExt)
                                                     || f2.ToUpper().EndsWith(AffxResource.SomaticMutationExt))
                                  select f).ToArray();
            // Cleared before reading, so files that now fail or are gone simply drop out of the
            // list.
            _refModelFileList.Clear();

            string msg = string.Empty;
            // Open sets fileType by ref for each file; it is checked against _refModelFileTypes
            // below.
            Hdf5FileType fileType = Hdf5FileType.Unknown;

            foreach (string f in filesFound)
            {
                // A new reader per file; the finally block closes it even when a check skips the
                // file with continue.
                var reader = new Hdf5RefModelReader();
                try
                {
                    bool openResult = reader.Open(f, ref fileType);

                    // Validate reference model before adding to the _refModelFileList
                    if (!openResult || !_refModelFileTypes.Contains(fileType))
                    {
                        continue;
                    }

                    string targetPrepTypeParamValue = string.Empty;
                    string arrayType = reader.ArrayType;
                    string naVersion = reader.NetAffxVersion;
                    string annotationFile;
                    // The APT2 annotation parameter is preferred, with the APT1 one as fallback.
                    if (reader.ContainParameter(Resources.APT2AnnotationFileParam, string.Empty))
                    {
                        annotationFile = reader.GetParameterValue(Resources.APT2AnnotationFileParam, string.Empty);
                    }
                    else
                    {
                        annotationFile = reader.GetParameterValue(Resources.APT1AnnotationFileParam, string.Empty);
                    }

                    // A file missing its array type, NA version or annotation file is skipped
                    // without any message; only exceptions are reported.
                    if (string.IsNullOrEmpty(arrayType) ||
                        string.IsNullOrEmpty(naVersion) ||
                        string.IsNullOrEmpty(annotationFile))
                    {
                        continue;
                    }

                    string category = reader.GetParameterValue(Resources.RefModelTypeParam, string.Empty);
                    string targetPrepTypeParamName = reader.GetParameterValue(Resources.TargetPrepTypeParamName, string.Empty);

                    // The paired GUID is preferred over the plain GUID as the analysis GUID.
                    if (reader.ContainParameter(Resources.PairedGuidParam, string.Empty))
                    {
                        targetPrepTypeParamValue = reader.GetParameterValue(Resources.PairedGuidParam, string.Empty);
                    }
                    else
                    {
                        targetPrepTypeParamValue = reader.GetParameterValue(Resources.GuidParam, string.Empty);
                    }

                    // The display name is the file name, plus tab-separated target prep text when
                    // present, for example "m.ref\t\tTarget Prep Type: X".
                    var file = new RefModelFile
                    {
                        ArrayType = arrayType,
                        Category = category,
                        Name = string.Format("{0}{1}", Path.GetFileName(f), string.IsNullOrEmpty(targetPrepTypeParamName) ? string.Empty : string.Format("\t\tTarget Prep Type: {0}", targetPrepTypeParamName)),
                        Value = f,
                        NAVersion = naVersion,
                        AnalysisGuid = targetPrepTypeParamValue,
                        AnnotationFile = annotationFile
                    };

                    if (!_refModelFileList.Contains(file))
                    {
                        _refModelFileList.Add(file);
                    }
                }
                catch (Exception e)
                {
                    // Each failing file is logged and its path added to a comma-separated list,
                    // which becomes one message after the loop.
                    msg = string.Format(AffxResource.LogFormat, MethodBase.GetCurrentMethod().Name, e.Message + ": " + f, e.Source, e.StackTrace);
                    m_Logger.Write(msg, Zensaro.Core.Common.Category.GeneralPurpose, Zensaro.Core.Common.Severity.FatalError);

                    if (string.IsNullOrEmpty(invalidId))
                    {
                        invalidId = f;
                    }
                    else
                    {
                        invalidId = invalidId + ", " + f;
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            if (!string.IsNullOrEmpty(invalidId))
            {
                errorMsg.Add(Resources.BadRefModelFile + "\n\r" + invalidId + "\n\r" + Resources.ContactDalrizo);
            }
        }

        /// <summary>
        /// Reads a comma-separated list from configuration and maps the tokens APT2, APT1 and
        /// APT1_5, compared in upper case, to file types; other tokens are ignored. For example,
        /// "apt2,APT1_5" adds two types. No known token adds Unknown, and any exception adds APT1.
        /// </summary>
        private void GetSupportedRefModelVersions(IConfigurationAccess callerSystemConfig)
        {
            string value = string.Empty;
            try
            {
                value = callerSystemConfig.GetValue("affx.refmodel.version");
                string[] pairs = value.Split(new[] { ',' });

                foreach (string val in pairs)
                {
                    if (val.ToUpper() == "APT2")
                    {
                        _refModelFileTypes.Add(Hdf5FileType.Apt2RefModelFile);
                    }
                    else if (val.ToUpper() == "APT1")
                    {
                        _refModelFileTypes.Add(Hdf5FileType.Apt1RefModelFile);
                    }
                    else if (val.ToUpper() == "APT1_5")
                    {
                        _refModelFileTypes.Add(Hdf5FileType.Apt1_5RefModelFile);
                    }
                }

                if (_refModelFileTypes.Count == 0)
                {
                    _refModelFileTypes.Add(Hdf5FileType.Unknown);
                }
            }
            catch
            {
                _refModelFileTypes.Add(Hdf5FileType.Apt1RefModelFile);
            }
        }

        /// <summary>
        /// Writes the header line, then one "name(path)" line per script with a star when a saved
        /// user setting named that file. The notification text is added once if any line was
        /// starred.
        /// </summary>
        private string FormatMessage(string message, List<KeyValuePair<string, string>> workflowScripts, List<string> savedUserSetting)
        {
            bool notifyuser = false;
            StringBuilder sb = new StringBuilder();
            sb.Append(message + "\n\r");
            foreach (KeyValuePair<string, string> workflow in workflowScripts)
            {
                sb.Append(workflow.Value + "(" + workflow.Key + ")");
                if (savedUserSetting.Contains(Path.GetFileName(workflow.Key)))
                {
                    notifyuser = true;
                    sb.Append("*");
                }

                sb.Append("\n\r");
            }

            if (notifyuser)
            {
                sb.Append(AffxResource.UserSettingNotification);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Formats the header with the version, then lists scripts as the other overload does,
        /// except that the star check uses the full key rather than the file name.
        /// </summary>
        private string FormatMessage(string message, string version, List<KeyValuePair<string, string>> workflowScripts,
            List<string> savedUserSettings)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format(message, version) + "\n\r");
            bool notifyuser = false;
            foreach (KeyValuePair<string, string> workflow in workflowScripts)
            {
                sb.Append(workflow.Value + "(" + workflow.Key + ")");
                if (savedUserSettings.Contains(workflow.Key))
                {
                    notifyuser = true;
                    sb.Append("*");
                }

                sb.Append("\n\r");
            }

            if (notifyuser)
            {
                sb.Append(AffxResource.UserSettingNotification);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one line per duplicate display name in the form "name(first* and second)". Each
        /// path is starred on its own when a saved user setting named its file.
        /// </summary>
        private string FormatMessage(string message, Dictionary<string, KeyValuePair<string, string>> workflowScripts,
            List<string> savedUserSettings)
        {
            StringBuilder sb = new StringBuilder();
            bool notifyuser = false;

            sb.Append(message + "\n\r");
            bool db1Exist = false;
            bool db2Exist = false;
            foreach (string db in workflowScripts.Keys)
            {
                db1Exist = false;
                db2Exist = false;

                KeyValuePair<string, string> dups = workflowScripts[db];
                if (savedUserSettings.Contains(Path.GetFileName(dups.Key)))
                {
                    db1Exist = true;
                }
                if (savedUserSettings.Contains(Path.GetFileName(dups.Value)))
                {
                    db2Exist = true;
                }

                sb.Append(db + "(" + dups.Key); if (db1Exist) { sb.Append("*"); }
                sb.Append(" and " + dups.Value);
                if (db2Exist) { sb.Append("*"); }
                sb.Append(")\n\r");
                
                if (db1Exist || db2Exist)
                {
                    notifyuser = true;
                }
            }

            if (notifyuser)
            {
                sb.Append(AffxResource.UserSettingNotification);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Unlike the parameterless overload, it keeps stored order and doesn't deduplicate. Both
        /// array type and NA version must match exactly.
        /// </summary>
        public ObservableCollection<RefModelFile> RefModelFileCollection(string arrayType, string naVersion)
        {
            ObservableCollection<RefModelFile> refModelFileCollection = new ObservableCollection<RefModelFile>();

            IEnumerable<RefModelFile> refModelByArrayAndVersion = _refModelFileList.Where(r => r.ArrayType == arrayType && r.NAVersion == naVersion);

            foreach (var e in refModelByArrayAndVersion)
            {
                refModelFileCollection.Add(e);
            }

            return refModelFileCollection;
        }

        /// <summary>
        /// Adds an exact category match to the array-type and NA-version filter.
        /// </summary>
        public ObservableCollection<RefModelFile> RefModelFileCollection(string arrayType, string naVersion, string category)
        {
            ObservableCollection<RefModelFile> refModelFileCollection = new ObservableCollection<RefModelFile>();

            IEnumerable<RefModelFile> refModelByArrayAndVersionAndCategory =
                _refModelFileList.Where(r => r.ArrayType == arrayType && r.NAVersion == naVersion && r.Category == category);

            foreach (var e in refModelByArrayAndVersionAndCategory)
            {
                refModelFileCollection.Add(e);
            }

            return refModelFileCollection;
        }
        #endregion

        #region Annotation database
        /// <summary>
        /// Reads every file whose name ends in "annot.db" (case-insensitive) and loads its
        /// information table. A database is listed only when it has both the array-type and build
        /// entries; the HG version is optional and may be null.
        /// </summary>
        private void GetAnnotationDatabase(string libraryPath)
        {
            _annotationDatabase.Clear();
            string[] filesFound = (from f in Directory.GetFiles(libraryPath)
                                  let p=Path.GetFileName(f)
                                  where p != null && p.ToLower().EndsWith("annot.db")
                                  select f).ToArray();
            
            foreach (string f in filesFound)
            {
                string filenameofdb = Path.GetFileName(f);
                // The processor is disposed per file. An exception here is not caught in this
                // method, so during a load it reaches InitializeDataContent's handler and marks
                // the app to close.
                using (var annotatorProcessor = new AnnotationProcessor(f))
                {
                    var value = annotatorProcessor.ReadTable<Information>().ToList();
                    var arrayType = value.Where(a => a.key == AffxResource.NetAffxArrayTypeTag).FirstOrDefault();
                    var buildVersion = value.Where(v => (v.key == AffxResource.NetAffxBuildTag)).FirstOrDefault();
                    var hgVersion = value.Where(h => (h.key == AffxResource.NetAffxHGVersion)).FirstOrDefault();

                    if ((arrayType != null) && buildVersion != null)
                    {
                        // Category takes the array-type value, so the database can be matched
                        // against an array type.
                        AnnotationDatabase database = new AnnotationDatabase
                        {
                            Category = arrayType.value,
                            Name = filenameofdb,
                            Value = f,
                            NAVersion = buildVersion.value,
                            HGVersion = hgVersion != null ? hgVersion.value : null,
                        };

                        if (!_annotationDatabase.Contains(database))
                        {
                            _annotationDatabase.Add(database);
                        }
                    }
                }
            }
        }
        #endregion
    }
}

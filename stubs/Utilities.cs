// Stand-in for the shell's resource classes (namespace Utilities): configuration keys, container
// names and the messages the module shows, as plain text.
namespace Utilities
{
    public static class IxmelorResource
    {
        /// <summary>DIContainer name of the text logger.</summary>
        public const string TextLoggerKey = "TextLogger";

        /// <summary>DIContainer name of the workflow engine's cancel job.</summary>
        public const string IJobCancelWorkflow = "IJobCancelWorkflow";

        /// <summary>Analysis-app configuration key: the supported workflow schema versions, comma-separated.</summary>
        public const string AWConfigSchemaVersion = "workflow.schema.versions";

        /// <summary>System configuration key: the analysis type whose panel shows when none is selected.</summary>
        public const string ConfigureDefaultAnalysisType = "default.analysis.type";

        /// <summary>System configuration key: the default workflow name.</summary>
        public const string ConfigWorkflowNameChassystem = "default.workflow.name";

        /// <summary>Analysis-app configuration key: the default workflow name.</summary>
        public const string ConfigWorkflowNameAnalysisapp = "default.workflow.name";

        /// <summary>{0} method, {1} message, {2} source, {3} stack trace.</summary>
        public const string LogFormat = "{0}: {1} ({2})\n{3}";
    }

    public static class AffxResource
    {
        public const string TextLoggerKey = IxmelorResource.TextLoggerKey;

        public const string LogFormat = IxmelorResource.LogFormat;

        /// <summary>System configuration key: the workflow scripts' file extension, without the dot.</summary>
        public const string WorkflowScriptFileExtName = "workflow.script.extension";

        /// <summary>System configuration key: the intended use that workflow scripts must state.</summary>
        public const string ConfigIntendedUseKey = "intended.use";

        /// <summary>System configuration key: the array information files' extension.</summary>
        public const string ConfigArrayInfoFileExtensionKey = "array.info.extension";

        /// <summary>System configuration key: where to get library files.</summary>
        public const string ConfigNetAffxDownloadInfo = "library.download.info";

        public const string RefModelFilter = "*.refmodel";

        public const string RefModelExt = ".REFMODEL";

        public const string SomaticMutationExt = ".SMREF";

        /// <summary>Keys of an annotation database's information table.</summary>
        public const string NetAffxArrayTypeTag = "array-type";

        public const string NetAffxBuildTag = "annotation-build";

        public const string NetAffxHGVersion = "genome-version";

        public const string LibraryFileIsEmpty = "No usable workflow scripts were found in the library folder.";

        public const string DefaultGetLibFilesMessage = "Copy the library files for your arrays into the library folder, then restart the software.";

        public const string FileReadError = "Unable to read the file {0}.";

        public const string SoftwareCantRun = "The software can't run.";

        public const string ExceptionInitializingData = "An error occurred while loading the library. ";

        public const string ScriptFilesReadErr = "The following workflow scripts could not be read.";

        public const string WorkflowScriptVersionTooOld = "The following workflow scripts are too old for this version of the software.";

        public const string WorkflowScriptVersionTooNew = "The following workflow scripts are newer than this version of the software supports.";

        public const string IntendedUseValueNotEqual = "The intended use of the following workflow scripts does not match this system.";

        public const string DuplicateWorkflowScripts = "The following workflow scripts share an array type and a name.";

        public const string WorkflowsNotSupported = "The following workflow scripts are not supported by this software.";

        public const string MissingSavedUserSettings = "Saved settings were removed because their workflow scripts are no longer in the library: {0}";

        public const string UserSettingNotification = "* Saved user settings exist for this workflow.";
    }

    public static class AnalysisSetupResource
    {
        /// <summary>{0} is the text built so far.</summary>
        public const string ArrayTypeIsNull = "{0}Select an array type.\n";

        /// <summary>{0} is the text built so far.</summary>
        public const string AnalysisTypeIsNull = "{0}Select an analysis type.\n";
    }
}

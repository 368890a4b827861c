using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Specialized;
using Zensaro.Core.Common;
using Zensaro.WorkflowFramework;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Zensaro.AnalysisApplication.AnalysisSetup
{
    /// <summary>
    /// Validate All Workflow history file and removed workflows not supported
    /// </summary>
    class ValidateExistingWorkflows
    {
        #region Members

        private string callerSystemConfig;
        private ILogger m_Logger;
        private string workflowHistoryFile;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize An instance of ValidateExistingWorkflows class
        /// </summary>
        /// <param name="systemConfigFile">system config file</param>
        /// <param name="workflowHistoryPath">path of workflow history file</param>
        /// <param name="logger">logger instance</param>
        public ValidateExistingWorkflows(string systemConfigFile, string workflowHistoryPath, ILogger logger)
        {
            callerSystemConfig = systemConfigFile;
            workflowHistoryFile = workflowHistoryPath;
            m_Logger = logger;
        }

        /// <summary>
        /// Cleans AW Environment
        /// (workflow history file entries for non-supported workflows).
        /// </summary>
        /// <param name="awConfigFile"></param>
        public void CleanAWEnvironment(string awConfigFile, ref IList<string> errorMessageList)
        {
            //Get supported workflow list
            string allWorkflow = UtilitiesHelper.GetAnalysisAppConfigrationByKey(awConfigFile, Utilities.IxmelorResource.AWConfigSchemaVersion);
            // The configured value is a comma-separated list of workflow identifiers. Entries are
            // not trimmed, so a space after a comma becomes part of the next name. An empty value
            // yields a single empty entry rather than an empty list.
            List<string> allSupportedWorkflows = allWorkflow.Split(',').ToList();

            List<WorkflowItem> notSupportedWorkflows = WorkflowUtilities.GetNonSupportedWorkflows(workflowHistoryFile, allSupportedWorkflows);
            
            // Names are gathered in a set so a display name shared by several removed workflows is
            // listed only once in the user message.
            HashSet<string> workflowNames = new HashSet<string>();
            if (notSupportedWorkflows.Count > 0)
            {
                this.DeleteNotSupportedWorkflows(notSupportedWorkflows,ref workflowNames);
            }
            // The message is built only when at least one workflow was actually processed. Entries
            // that were already cancelled or have no status add nothing, so no message appears for
            // them.
            if (workflowNames.Count > 0)
            {
                // Each removed workflow's display name goes on its own line inside the resource
                // message.
                errorMessageList.Add(string.Format(Properties.Resources.NotSupportedWorkflowDeletedUserMsg, string.Join("\n", workflowNames)));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Deleted workflow which not supported anymore by current version of software
        /// </summary>
        /// <param name="notSupportedWorkflows">List of all non supported workflows</param>
        private void DeleteNotSupportedWorkflows(List<WorkflowItem> notSupportedWorkflows, ref HashSet<string> workflowNames)
        {
            foreach (WorkflowItem item in notSupportedWorkflows)
            {
                // Workflows without a status, or already cancelled, are left untouched: they are
                // neither deleted nor removed from history.
                if ((item.WorkflowStatus != null) && (item.WorkflowStatus.StatusValue != ExecutionStatus.Canceled))
                {
                    // The name is recorded before the delete is attempted. A workflow whose
                    // removal fails and is only logged is still reported to the user.
                    workflowNames.Add(item.WorkflowDisplayName);

                    this.DeleteNonSupportedWorkflow(item);
                }
            }
        }

        /// <summary>
        /// Delete Non Supported entry from work and temp folder , workflow
        /// Investigator folder and history file
        /// </summary>
        /// <param name="item"></param>
        private void DeleteNonSupportedWorkflow(WorkflowItem item)
        {
            // Any failure is logged and swallowed so that one bad entry does not stop the
            // remaining workflows from being processed.
            try
            {
                //Cancel if Work is not Complete or Cancelled and Delete params file exists
                if (File.Exists(item.DeleteWorkflowParamFile))
                {
                    IJobCancelWorkflow cancelWorkflow = DIContainer.Resolve<IJobCancelWorkflow>(Utilities.IxmelorResource.IJobCancelWorkflow);
                    cancelWorkflow.JobStatusChanged += new CancelJobStatusChangedHandler(cancelWorkflow_JobStatusChanged);
                    // When a delete-params file exists, cleanup is handed to the cancel job and
                    // the local folders are not deleted here.
                    cancelWorkflow.ExecuteJob(new Job() { WorkflowID = item.WorkflowID, AppID = item.ApplicationID, JobParams = item.DeleteWorkflowParamFile });
                }
                else
                {
                    //Delete workflow from Work
                    string localWorkFolder = UtilitiesHelper.GetgLocalWorkFolder(callerSystemConfig);
                    // The work and temp folders are located by the workflow's short name under the
                    // configured roots.
                    localWorkFolder = Path.Combine(localWorkFolder, item.WorkflowShortName);
                    if (Directory.Exists(localWorkFolder))
                    {
                        // Deletion is recursive and removes all contents of the folder.
                        Directory.Delete(localWorkFolder,true);
                    }

                    //Delete workflow from Temp
                    string tempLocalPath = UtilitiesHelper.GetConfigTempPath(callerSystemConfig);
                    tempLocalPath = Path.Combine(tempLocalPath, item.WorkflowShortName);
                    if (Directory.Exists(tempLocalPath))
                    {
                        Directory.Delete(tempLocalPath, true);
                    }
                }

                //Remove workflow from workflow history database
                IWorkflowHistoryDataAccess dataAccessExecution = IntializeWorkflowDataHistory();
                // The history entry is keyed by submit date, so this runs after the cancel or the
                // folder deletion. If either of those throws, the history entry stays in place.
                dataAccessExecution.RemoveWorkflow(item.SubmitDate);

                //Log message
                string message = string.Format(Properties.Resources.NonSupportedWorkflowDeleted, item.WorkflowName);
                m_Logger.Write(message, Category.Info, Severity.High);
            }
            catch (Exception exc)
            {
                //Log error
                string message = string.Format(Utilities.IxmelorResource.LogFormat, MethodBase.GetCurrentMethod().Name, exc.Message, exc.Source, exc.StackTrace);
                m_Logger.Write(message, Category.Exception, Severity.Error);
            }
        }

        /// <summary>
        /// Intialize workfow history data access instance
        /// </summary>
        private IWorkflowHistoryDataAccess IntializeWorkflowDataHistory()
        {
            IWorkflowHistoryDataAccess workflowHistoryDataAccess = new WorkflowHistoryDataAccess();
            NameValueCollection collection = new NameValueCollection();
            // The history file path is passed to the data access layer under the column-name key
            // it expects.
            collection.Add(DBWorkflowResource.DBNVColumnName, workflowHistoryFile);
            workflowHistoryDataAccess.Initialize(collection);
            return workflowHistoryDataAccess;
        }

        /// <summary>
        /// Watch for Cancelling events
        /// </summary>
        private void cancelWorkflow_JobStatusChanged(object sender, CancelJobEventArgs jobEventArgs)
        {
        }

        #endregion
    }
}

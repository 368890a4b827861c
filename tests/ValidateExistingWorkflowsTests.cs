/*
 * Runs the workflow environment cleanup against a written history of four runs and checks what it
 * removes, keeps and reports. Completed schema 1.0 runs are dropped from history and listed in one
 * message. The plain one also loses its work and temp folders. The one with a DeleteParamFile
 * instead goes to the registered cancel job and keeps its folder. The cancelled run and the schema
 * 2.0 run stay in history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Utilities;
using Xunit;
using Zensaro.AnalysisApplication.AnalysisSetup;
using Zensaro.Core.Common;
using Zensaro.WorkflowFramework;

namespace AnalysisSetup.Tests
{
    public class ValidateExistingWorkflowsTests
    {
        [Fact]
        public void UnsupportedWorkflowsAreRemovedUnlessCancelled()
        {
            var shell = new TestShell();
            string deleteParams = Path.Combine(shell.Root, "engine.params");
            File.WriteAllText(deleteParams, "params");
            new XElement("WorkflowHistory",
                Run("old", "1.0", "Completed", 1, null),
                Run("cancelled", "1.0", "Canceled", 2, null),
                Run("engine", "1.0", "Completed", 3, deleteParams),
                Run("current", "2.0", "Completed", 4, null)).Save(shell.HistoryFile);
            foreach (string folder in new[] { "work/old", "temp/old", "work/cancelled", "work/engine" })
            {
                Directory.CreateDirectory(Path.Combine(shell.Root, folder));
            }
            var cancelJob = new CancelWorkflowJob();
            var jobs = new List<Job>();
            // Subscribing before the cleanup runs records every job the cancel job reports, so the
            // test can require exactly one.
            cancelJob.JobStatusChanged += (sender, e) => jobs.Add(e.Job);
            DIContainer.Register<IJobCancelWorkflow>(IxmelorResource.IJobCancelWorkflow, cancelJob);
            IList<string> messages = new List<string>();

            // The history path is read back from the AW config the shell wrote, whose workflow DB
            // entry names HistoryFile.
            new ValidateExistingWorkflows(shell.SystemConfigurationFullName, UtilitiesHelper.GetConfigWorkflowDBPath(shell.AWConfigurationFullName),
                DIContainer.Resolve<ILogger>(IxmelorResource.TextLoggerKey)).CleanAWEnvironment(shell.AWConfigurationFullName, ref messages);

            Assert.False(Directory.Exists(Path.Combine(shell.Root, "work/old")) || Directory.Exists(Path.Combine(shell.Root, "temp/old")));
            Assert.True(Directory.Exists(Path.Combine(shell.Root, "work/cancelled")) && Directory.Exists(Path.Combine(shell.Root, "work/engine")));
            Job job = jobs.Single();
            Assert.Equal("id-engine", job.WorkflowID);
            Assert.Equal(deleteParams, job.JobParams);
            Assert.Equal(new[] { "cancelled", "current" }, XElement.Load(shell.HistoryFile).Elements().Select(w => (string)w.Attribute("ShortName")));
            string message = messages.Single();
            // Appending a newline lets an entry at the very end of the message match, and the
            // trailing \n keeps "Run old" from matching a longer name.
            Assert.Contains("Run old\n", message + "\n");
            Assert.Contains("Run engine\n", message + "\n");
            Assert.DoesNotContain("Run cancelled", message);
        }

        private static XElement Run(string shortName, string schema, string status, int day, string deleteParams)
        {
            // The day becomes a date in January 2020, so 3 gives 2020-01-03. WorkflowID is "id-"
            // plus the short name, so "engine" yields "id-engine". A null deleteParams leaves out
            // the DeleteParamFile attribute.
            return new XElement("Workflow", new XAttribute("Name", shortName), new XAttribute("DisplayName", "Run " + shortName),
                new XAttribute("ShortName", shortName), new XAttribute("SchemaVersion", schema), new XAttribute("Status", status),
                new XAttribute("SubmitDate", new DateTime(2020, 1, day).ToString("o")), new XAttribute("WorkflowID", "id-" + shortName),
                deleteParams == null ? null : new XAttribute("DeleteParamFile", deleteParams));
        }
    }
}

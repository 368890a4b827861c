/*
 * Each test builds a library through TestShell, calls Load once, and then checks three results:
 * the array and analysis lists in shell.Data, the files moved into an archive folder under the
 * library path, and the messages collected. Scripts are written with an array type, an analysis
 * type and a display name. Optional schema, intendedUse and Key=Value defaults decide whether the
 * load accepts or archives a script. A rejected script shows up in its group's message as
 * DisplayName(full path).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilities;
using Xunit;
using Zensaro.Common.Data.Configurations;

namespace AnalysisSetup.Tests
{
    public class LibraryLoadTests
    {
        [Fact]
        public void LoadListsGoodScriptsAndArchivesAnOldOne()
        {
            var shell = new TestShell();
            shell.Script("cn.wfs", "ArrayA", "CN", "Copy Number");
            shell.Script("exp.wfs", "ArrayA", "EXP", "Expression");
            // Schema "1.0" sits below the supported version, so CompareSchemaVersion gives TooOld.
            // The script is archived rather than listed.
            string old = shell.Script("old.wfs", "ArrayA", "CN", "Old Copy Number", schema: "1.0");

            shell.Load();

            Assert.False(shell.IsAppClose);
            // Two accepted scripts share ArrayA, but the array type is listed only once.
            Assert.Equal(new[] { "ArrayA" }, shell.Data.ArrayTypeCollection().Select(a => a.Value));
            Assert.Equal(new[] { "Copy Number", "Expression" }, shell.Data.AnalysisDataCollection("ArrayA").Select(a => a.DisplayName));
            Assert.True(shell.Archived("old.wfs"));
            string message = shell.Message(AffxResource.WorkflowScriptVersionTooOld);
            Assert.Contains("Old Copy Number(" + old + ")", message);
            Assert.Contains(" The workflows have been archived in the folder " + shell.LibraryPath, message);
        }

        [Fact]
        public void AnalysesSortByOrderThenNameAndArrayTypesAreListedOnce()
        {
            var shell = new TestShell();
            shell.Script("b.wfs", "ArrayA", "CN", "Beta", "2.0", "RUO", "Order=2");
            shell.Script("a.wfs", "ArrayA", "EXP", "Alpha", "2.0", "RUO", "Order=2");
            shell.Script("z.wfs", "ArrayA", "CN", "Zeta", "2.0", "RUO", "Order=1");
            shell.Script("n.wfs", "ArrayA", "CN", "Aardvark");
            shell.Script("x.wfs", "ArrayB", "CN", "Xray");

            shell.Load();

            // Analyses sort by ascending Order, then by name. Zeta (Order=1) comes first, then
            // Alpha and Beta (both Order=2, by name). Aardvark has no Order and lands last even
            // though its name sorts first.
            Assert.Equal(new[] { "Zeta", "Alpha", "Beta", "Aardvark" }, shell.Data.AnalysisDataCollection("ArrayA").Select(a => a.DisplayName));
            Assert.Equal(new[] { "ArrayA", "ArrayB" }, shell.Data.ArrayTypeCollection().Select(a => a.Value));
        }

        [Fact]
        public void RejectedScriptsAreArchivedEachWithItsMessage()
        {
            var shell = new TestShell();
            shell.Script("cn.wfs", "ArrayA", "CN", "Copy Number");
            // A script with no display name is grouped under the read errors and named "Not
            // Available".
            string noName = shell.Script("noname.wfs", "ArrayA", "CN", null);
            // "two" is not a number, so CompareSchemaVersion returns Unknown. The script lands
            // among the read errors rather than under too old or too new.
            string badVersion = shell.Script("badversion.wfs", "ArrayA", "CN", "Bad Version", schema: "two");
            string clinical = shell.Script("clinical.wfs", "ArrayA", "CN", "Clinical", intendedUse: "Dx");
            // The analysis type NOPE is not supported, which gets the script archived under
            // WorkflowsNotSupported.
            string unsupported = shell.Script("nope.wfs", "ArrayA", "NOPE", "Unsupported");
            // Schema "3.0" is above the supported version, so it is TooNew.
            string tooNew = shell.Script("new.wfs", "ArrayA", "EXP", "Newer", schema: "3.0");

            shell.Load();

            Assert.Equal(new[] { "Copy Number" }, shell.Data.AnalysisDataCollection("ArrayA").Select(a => a.DisplayName));
            foreach (string file in new[] { "noname.wfs", "badversion.wfs", "clinical.wfs", "nope.wfs", "new.wfs" })
            {
                Assert.True(shell.Archived(file), file);
            }
            string unreadable = shell.Message(AffxResource.ScriptFilesReadErr);
            Assert.Contains("Not Available(" + noName + ")", unreadable);
            Assert.Contains("Bad Version(" + badVersion + ")", unreadable);
            Assert.Contains("Clinical(" + clinical + ")", shell.Message(AffxResource.IntendedUseValueNotEqual));
            Assert.Contains("Unsupported(" + unsupported + ")", shell.Message(AffxResource.WorkflowsNotSupported));
            Assert.Contains("Newer(" + tooNew + ")", shell.Message(AffxResource.WorkflowScriptVersionTooNew));
        }

        [Fact]
        public void DuplicatesAreBothArchivedAndASavedOneIsStarred()
        {
            var shell = new TestShell();
            shell.Script("cn.wfs", "ArrayA", "CN", "Copy Number");
            // d1 and d2 share an array type and a display name, so both are archived and neither
            // is listed. The ArrayB pair with the same name is a separate duplicate pair, reported
            // in the same message.
            string saved = shell.Script("d1.wfs", "ArrayA", "EXP", "Expression");
            string other = shell.Script("d2.wfs", "ArrayA", "EXP", "Expression");
            string otherArray = shell.Script("b1.wfs", "ArrayB", "EXP", "Expression");
            shell.Script("b2.wfs", "ArrayB", "EXP", "Expression");
            // Fields are array type, analysis type, script file and a time. A saved setting for d1
            // is what earns it the star in the duplicate message.
            shell.Settings("ArrayA|EXP|d1.wfs|2020");

            shell.Load();

            Assert.Equal(new[] { "Copy Number" }, shell.Data.AnalysisDataCollection("ArrayA").Select(a => a.DisplayName));
            Assert.True(shell.Archived("d1.wfs") && shell.Archived("d2.wfs") && shell.Archived("b1.wfs") && shell.Archived("b2.wfs"));
            string message = shell.Message(AffxResource.DuplicateWorkflowScripts);
            Assert.Contains("Expression(", message);
            Assert.Contains(saved + "*", message);
            Assert.Contains(other, message);
            Assert.Contains(otherArray, message);
            Assert.DoesNotContain(other + "*", message);
            // The notification closes the message and explains the star.
            Assert.EndsWith(AffxResource.UserSettingNotification, message);
        }

        [Fact]
        public void NewWorkflowGetsADefaultSettingTimedByItsOrder()
        {
            var shell = new TestShell();
            shell.Script("cn.wfs", "ArrayA", "CN", "Copy Number", "2.0", "RUO", "Order=10", "Model=model.ref");

            shell.Load();

            UserSetting setting = new UserSettingSupportXML { ConfigurationFile = shell.UserSettingsFilePath }.GetSettingsForArrayAndWorkflow("ArrayA", "cn.wfs");
            // With Order=10 the new setting's submit time is expected to be 230 minutes after
            // DateTime.MinValue.
            Assert.Equal(DateTime.MinValue.AddMinutes(230), setting.SubmitTime);
            Assert.Equal("CN", setting.AnalysisType);
            // The relative Model default is stored as its full path inside the library.
            Assert.Contains(new KeyValuePair<string, string>("Model", shell.Lib("model.ref")), setting.Settings);
            Assert.Equal("ArrayA", shell.Data.DefaultArrayType);
        }

        [Fact]
        public void NewestSavedSettingGivesTheDefaultsAndMissingScriptsLoseTheirs()
        {
            var shell = new TestShell();
            shell.Script("cn.wfs", "ArrayA", "CN", "Copy Number");
            shell.Script("exp.wfs", "ArrayB", "EXP", "Expression");
            // The 2021 setting is the newest, so it supplies the defaults. gone.wfs is not in the
            // library, so its setting is removed and reported. generated.wfs is also absent, but
            // the assertions show it is dropped without being named in the message.
            shell.Settings("ArrayA|CN|cn.wfs|2020", "ArrayB|EXP|exp.wfs|2021", "ArrayA|CN|gone.wfs|2022", "ArrayA|CN|generated.wfs|2008");

            shell.Load();

            Assert.Equal("ArrayB", shell.Data.DefaultArrayType);
            Assert.Equal("EXP", shell.Data.DefaultAnalysisType);
            // The NA version comes from the ArrayB script chosen by the newest setting.
            Assert.Equal("naArrayB", shell.Data.DefaultNAVersion);
            Assert.Equal(string.Format(AffxResource.MissingSavedUserSettings, "gone.wfs"), shell.Message("Saved settings"));
            var left = new UserSettingSupportXML { ConfigurationFile = shell.UserSettingsFilePath }.GetUserSettingData();
            Assert.Equal(new[] { "cn.wfs", "exp.wfs" }, left.Select(s => s.WorkflowScript).OrderBy(s => s));
        }

        [Fact]
        public void EmptyLibraryTellsWhereToGetFilesAndKeepsRunning()
        {
            var shell = new TestShell().Load();

            Assert.False(shell.IsAppClose);
            // With no scripts there is exactly one message, joining the two texts with "\n\r". The
            // app stays open.
            Assert.Equal(AffxResource.LibraryFileIsEmpty + "\n\r" + AffxResource.DefaultGetLibFilesMessage, shell.ErrorMessageList.Single());
        }

        [Fact]
        public void UnreadableAnalysisAppConfigurationClosesTheApp()
        {
            var shell = new TestShell();
            shell.Script("cn.wfs", "ArrayA", "CN", "Copy Number");
            File.WriteAllText(shell.AWConfigurationFullName, "not a configuration");

            shell.Load();

            Assert.True(shell.IsAppClose);
            // An unreadable analysis-app configuration closes the app with a single message. That
            // message is the formatted read error with the path, a space, then SoftwareCantRun.
            Assert.Equal(string.Format(AffxResource.FileReadError + " ", shell.AWConfigurationFullName) + AffxResource.SoftwareCantRun, shell.ErrorMessageList.Single());
        }

        [Fact]
        public void EmptyLibraryFileIsArchivedAndListed()
        {
            var shell = new TestShell();
            shell.Script("cn.wfs", "ArrayA", "CN", "Copy Number");
            File.WriteAllText(shell.Lib("notes.txt"), string.Empty);

            shell.Load();

            Assert.True(shell.Archived("notes.txt"));
            // The empty file is archived, and its name follows ": \n\r" in the archive message.
            Assert.EndsWith(": \n\rnotes.txt", shell.Message("The following files have been archived in the folder " + shell.LibraryPath));
        }
    }
}

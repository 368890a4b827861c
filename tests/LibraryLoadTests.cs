using System.IO;
using System.Linq;
using Utilities;
using Xunit;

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
            string old = shell.Script("old.wfs", "ArrayA", "CN", "Old Copy Number", schema: "1.0");

            shell.Load();

            Assert.False(shell.IsAppClose);
            Assert.Equal(new[] { "ArrayA" }, shell.Data.ArrayTypeCollection().Select(a => a.Value));
            Assert.Equal(new[] { "Copy Number", "Expression" }, shell.Data.AnalysisDataCollection("ArrayA").Select(a => a.DisplayName));
            Assert.True(shell.Archived("old.wfs"));
            string message = shell.Message(AffxResource.WorkflowScriptVersionTooOld);
            Assert.Contains("Old Copy Number(" + old + ")", message);
            Assert.Contains(" The workflows have been archived in the folder " + shell.LibraryPath, message);
        }
    }
}

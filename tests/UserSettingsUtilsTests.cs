/*
 * Checks how the latest saved workflow for an array is chosen. The newest saved entry whose script
 * is missing from the library is passed over for the next newest that exists, and null comes back
 * when none exists.
 */
using Microsoft.Practices.Unity;
using Xunit;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.Common.Data.Configurations;

namespace AnalysisSetup.Tests
{
    public class UserSettingsUtilsTests
    {
        [Fact]
        public void NewestSavedWorkflowStillInTheLibraryWins()
        {
            var shell = new TestShell();
            shell.Script("cn.wfs", "ArrayA", "CN", "Copy Number");
            shell.Script("exp.wfs", "ArrayA", "EXP", "Expression");
            shell.Load();
            IUserSettingsUtils utils = shell.Container.Resolve<IUserSettingsUtils>();
            UserSetting latest;

            // These settings are written after Load. gone.wfs from 2022 is newest but absent, so
            // exp.wfs from 2021 wins over cn.wfs from 2020.
            shell.Settings("ArrayA|CN|cn.wfs|2020", "ArrayA|EXP|exp.wfs|2021", "ArrayA|CN|gone.wfs|2022");
            Assert.Equal(shell.Lib("exp.wfs"), utils.GetLatestWorkflowForArray(shell.Container, "ArrayA", out latest));
            Assert.Equal("exp.wfs", latest.WorkflowScript);

            shell.Settings("ArrayA|CN|gone.wfs|2022");
            Assert.Null(utils.GetLatestWorkflowForArray(shell.Container, "ArrayA", out latest));
            Assert.Null(latest);
        }
    }
}

/*
 * Resolving from TestShell's container shows what the module registers: one shared AnalysisData
 * behind IAnalysisData, and UserSettingsUtils behind IUserSettingsUtils.
 */
using Xunit;
using Zensaro.AnalysisApplication.AnalysisSetup;
using Zensaro.AnalysisApplication.Infrastructure;
using Microsoft.Practices.Unity;

namespace AnalysisSetup.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void ModuleRegistersOneAnalysisDataAndTheUserSettingsUtils()
        {
            var shell = new TestShell();

            IAnalysisData first = shell.Container.Resolve<IAnalysisData>();
            Assert.IsType<AnalysisData>(first);
            // Two resolutions return the same instance, so every consumer shares one AnalysisData.
            Assert.Same(first, shell.Container.Resolve<IAnalysisData>());
            Assert.IsType<UserSettingsUtils>(shell.Container.Resolve<IUserSettingsUtils>());
        }
    }
}

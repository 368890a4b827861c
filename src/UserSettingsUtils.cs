/*
 * Looks up user settings for an array type from the configured settings file and returns the
 * library path of the first setting whose workflow script matches an available analysis. The
 * matching setting comes back through the out parameter. Services come from the supplied Unity
 * container.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.Common.Data.Configurations;
using Microsoft.Practices.Unity;

namespace Zensaro.AnalysisApplication.AnalysisSetup
{
    /// <summary>
    /// This class contains methods for common methods for analysis setup
    /// </summary>
    public class UserSettingsUtils : IUserSettingsUtils
    {
        public string GetLatestWorkflowForArray(IUnityContainer _container, string arrayType, out UserSetting latestUserSetting)
        {
            // Cleared first so callers see null whenever no match is returned.
            latestUserSetting = null;
            List<UserSetting> userSettings = null;

            var app = _container.Resolve<IIxmelorTransmiss>();
            var search = _container.Resolve<IAnalysisData>();

            string newWorkflowScript = string.Empty;

            // The settings reader is disposed before matching starts, so only the returned list is
            // used afterwards.
            using (IUserSettingIO settingIO = new UserSettingSupportXML())
            {
                settingIO.ConfigurationFile = app.UserSettingsFilePath;
                userSettings = settingIO.GetDateOrderedUserSettings(arrayType);
            }
            if (userSettings != null)
            {
                foreach (UserSetting settings in userSettings)
                {
                    // Check to see if workflow exists, we don't want to use it if not.
                    newWorkflowScript = Path.Combine(app.LibraryPath, settings.WorkflowScript);
                    // The available analyses are fetched again on every pass, once per setting
                    // checked.
                    var analysisAvailable = search.AnalysisDataCollection(arrayType);
                    // The comparison is an exact, case-sensitive string match between the combined
                    // full path and DbName.
                    if(analysisAvailable.Where(p => p.DbName.Equals(newWorkflowScript)).Count() > 0)
                    {
                        latestUserSetting = settings;
                        return newWorkflowScript;
                    }
                }
            }
            // This is reached for a null list, an empty list or no match.
            return null;
        }
    }
}

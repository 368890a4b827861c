// Stand-in for the application shell's shared library (Zensaro.AnalysisApplication.Infrastructure):
// the contracts, events and models that the shell and its modules share.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Zensaro.Common.Data.Configurations;
using Zensaro.WorkflowFramework;

namespace Zensaro.AnalysisApplication.Infrastructure
{
    #region Services

    public interface IAnalysisData
    {
        string DefaultArrayType { get; set; }

        string DefaultAnalysisType { get; set; }

        string DefaultNAVersion { get; set; }

        string DefaultWorkflowScript { get; set; }

        ObservableCollection<ArrayType> ArrayTypeCollection();

        ObservableCollection<AnalysisType> AnalysisDataCollection(string arrayType);

        ObservableCollection<RefModelFile> RefModelFileCollection();

        ObservableCollection<RefModelFile> RefModelFileCollection(string arrayType, string naVersion);

        ObservableCollection<RefModelFile> RefModelFileCollection(string arrayType, string naVersion, string category);

        ObservableCollection<AnnotationDatabase> AnnotationDatabaseCollection();

        bool VerifySchemaVersion(List<string> awVersions, bool pointVersionOk, WorkflowDBInformation dbInfo,
            ref List<KeyValuePair<string, string>> schemaTooNew, ref List<KeyValuePair<string, string>> schemaTooOld, ref List<KeyValuePair<string, string>> badDbInfoError,
            string workflowScript);

        string GetNetAffxDownloadMsg(string configFile);

        string FormatGetLibFilesMsg(string awVersion, string configDB);

        void UpdateAnalysisTypeList(string workflowdb, WorkflowDBInformation dbInfo, List<KeyValuePair<string, string>> defaults,
            ref Dictionary<string, KeyValuePair<string, string>> duplicates);

        void InitializeDataContent(string userSettingsFilePath, string callerSystemConfig,
            string analysisappConfig, string libraryPath, ref bool IsAppClose, ref IList<string> errorMessageList);

        void GetRefModelFiles(string libraryPath, ref IList<string> errorMsg);
    }

    public interface IUserSettingsUtils
    {
        string GetLatestWorkflowForArray(IUnityContainer _container, string arrayType, out UserSetting latestUserSetting);
    }

    /// <summary>
    /// What the shell hands to its modules: where its files are, and what they report back.
    /// </summary>
    public interface IIxmelorTransmiss
    {
        string UserSettingsFilePath { get; }

        string SystemConfigurationFullName { get; }

        string AWConfigurationFullName { get; }

        string LibraryPath { get; }

        bool IsAppClose { get; set; }

        IList<string> ErrorMessageList { get; set; }
    }

    public interface IMessageBoxService
    {
        IMessageBoxService New();

        void ShowError(string message);

        void ShowWarning(string message);
    }

    #endregion

    #region View models

    public interface IViewModel : IDisposable
    {
        bool IsBusy { get; }

        string Message { get; }

        void Closing();

        object View { get; }
    }

    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(params string[] propertyNames)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                foreach (string name in propertyNames)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        public virtual void Dispose()
        {
        }
    }

    public class GenericCommand : ICommand
    {
        private readonly Action _execute;

        public GenericCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    #endregion

    #region Events

    public enum TransferType
    {
        DeleteParameterPair,
        MatchPairResult,
        MatchPair,
        AnalysisDescription,
    }

    public class TransferEventArgs
    {
        public TransferType TransType { get; set; }

        public object SendContent { get; set; }

        public string Message { get; set; }
    }

    public class ControlStatusEvent : CompositePresentationEvent<TransferEventArgs> { }

    public class ConfigurationCheckEvent : CompositePresentationEvent<TransferEventArgs> { }

    public class UserSettingChangeEvent : CompositePresentationEvent<TransferEventArgs> { }

    public class SubmitCallBackEvent : CompositePresentationEvent<TransferEventArgs> { }

    public class KeepPairListEvent : CompositePresentationEvent<TransferEventArgs> { }

    public class LibraryPathChangedEvent : CompositePresentationEvent<string> { }

    public class SubmitEvent : CompositePresentationEvent<string> { }

    public class RefModelFileRefreshEvent : CompositePresentationEvent<string> { }

    public class AnalysisTypeChangedEvent : CompositePresentationEvent<AnalysisType> { }

    #endregion

    #region Models

    public class ArrayType
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class AnalysisType
    {
        public string ArrayType { get; set; }

        public string NAVersion { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Full path of the workflow script.
        /// </summary>
        public string DbName { get; set; }

        public int Order { get; set; }
    }

    public class RefModelFile
    {
        public string ArrayType { get; set; }

        public string Category { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string NAVersion { get; set; }

        public string AnalysisGuid { get; set; }

        public string AnnotationFile { get; set; }
    }

    public class AnnotationDatabase
    {
        public string Category { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string NAVersion { get; set; }

        public string HGVersion { get; set; }
    }

    public class AssayType
    {
    }

    #endregion
}

namespace Zensaro.AnalysisApplication.AnalysisSetupWorkflowInfo
{
    /// <summary>
    /// The parameter pair that a panel hands on when the analysis type changes.
    /// </summary>
    public class PairParameter
    {
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Utilities;
using Zensaro.AnalysisApplication.AnalysisSetup;
using Zensaro.AnalysisApplication.AnalysisSetupWorkflowInfo;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.Common.Data.Configurations;
using Zensaro.Core.Common;
using Zensaro.WorkflowFramework;

namespace Shell
{
    /// <summary>
    /// Does the application shell's part for the analysis-setup module: builds the container,
    /// registers what the module and its view model resolve, loads the module and shows its view.
    /// Files live beside Shell.exe: the two configuration files, usersettings.xml and library\.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Directory.SetCurrentDirectory(folder);
            Transmiss transmiss = new Transmiss(folder);

            IUnityContainer container = new UnityContainer();
            RegionManager regionManager = new RegionManager();
            Region mainRegion = new Region();
            regionManager.Regions.Add("MainRegion", mainRegion);
            container.RegisterInstance<IRegionManager>(regionManager);
            EventAggregator eventAggregator = new EventAggregator();
            container.RegisterInstance<IEventAggregator>(eventAggregator);
            container.RegisterInstance<IModuleManager>(new ModuleManager());
            container.RegisterInstance<IIxmelorTransmiss>(transmiss);
            container.RegisterInstance<IMessageBoxService>(new MessageBoxService());
            DIContainer.Register<ILogger>(IxmelorResource.TextLoggerKey, new TextLogger(Path.Combine(folder, "shell.log")));
            DIContainer.Register<IJobCancelWorkflow>(IxmelorResource.IJobCancelWorkflow, new CancelWorkflowJob());

            // A stand-in panel and creation manager for each analysis type the settings list.
            string analysisTypes = ConfigurationAccess.GetConfigurationInstance(transmiss.SystemConfigurationFullName, false).GetValue("shell.analysis.types");
            foreach (string analysisType in analysisTypes.Split(','))
            {
                container.RegisterType<IViewModel, StandInPanel>(analysisType);
                DIContainer.Register<IWorkflowCreationManager>(analysisType, new StandInCreationManager());
            }

            // The shell runs the submitted workflow; this one shows the name and answers as the shell does.
            eventAggregator.GetEvent<SubmitEvent>().Subscribe(workflowName =>
            {
                MessageBox.Show("Submitted: " + workflowName, "Analysis setup");
                eventAggregator.GetEvent<SubmitCallBackEvent>().Publish(new TransferEventArgs());
            }, ThreadOption.UIThread, true);

            AnalysisSetupModule module = new AnalysisSetupModule(container);
            module.Initialize();

            foreach (string message in transmiss.ErrorMessageList)
            {
                MessageBox.Show(message, "Analysis setup");
            }
            if (!transmiss.IsAppClose)
            {
                new Application().Run(new Window { Title = "Analysis setup", Width = 640, Height = 480, Content = mainRegion.ActiveView });
            }
        }
    }

    public class Transmiss : IIxmelorTransmiss
    {
        public Transmiss(string folder)
        {
            UserSettingsFilePath = Path.Combine(folder, "usersettings.xml");
            SystemConfigurationFullName = Path.Combine(folder, "system.config");
            AWConfigurationFullName = Path.Combine(folder, "analysisapp.config");
            LibraryPath = Path.Combine(folder, "library");
        }

        public string UserSettingsFilePath { get; private set; }

        public string SystemConfigurationFullName { get; private set; }

        public string AWConfigurationFullName { get; private set; }

        public string LibraryPath { get; private set; }

        public bool IsAppClose { get; set; }

        public IList<string> ErrorMessageList { get; set; }
    }

    public class MessageBoxService : IMessageBoxService
    {
        public IMessageBoxService New()
        {
            return new MessageBoxService();
        }

        public void ShowError(string message)
        {
            MessageBox.Show(message, "Analysis setup", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowWarning(string message)
        {
            MessageBox.Show(message, "Analysis setup", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// Stand-in for an analysis's own panel, which lives in another module. It has no parameters,
    /// so it reports itself complete once built, and plays the panel's part when the analysis
    /// type changes, while it is live.
    /// </summary>
    public class StandInPanel : ViewModelBase, IViewModel
    {
        private readonly TextBlock _view = new TextBlock { Text = "The analysis's own panel goes here.", Margin = new Thickness(8) };
        private readonly IEventAggregator _eventAggregator;
        private readonly PairParameter _pair = new PairParameter();
        private bool _disposed;

        public StandInPanel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<KeepPairListEvent>().Subscribe(KeepPairListEventHandler, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<ControlStatusEvent>().Publish(new TransferEventArgs { SendContent = true, Message = string.Empty });
        }

        private void KeepPairListEventHandler(TransferEventArgs args)
        {
            // The event has no unsubscribe: a disposed panel stays subscribed and must not answer.
            if (_disposed)
            {
                return;
            }
            if (args.TransType == TransferType.DeleteParameterPair)
            {
                _eventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs { TransType = TransferType.MatchPairResult, SendContent = _pair });
            }
            else if (args.TransType == TransferType.MatchPair)
            {
                _eventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs { TransType = TransferType.AnalysisDescription });
            }
        }

        public override void Dispose()
        {
            _disposed = true;
        }

        public bool IsBusy
        {
            get { return false; }
        }

        public string Message
        {
            get { return string.Empty; }
        }

        public void Closing()
        {
        }

        public object View
        {
            get { return _view; }
        }
    }

    /// <summary>
    /// Stand-in for the workflow engine's creation manager of an analysis type.
    /// </summary>
    public class StandInCreationManager : IWorkflowCreationManager
    {
    }
}

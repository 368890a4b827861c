/*
 * Runs an analysis-setup screen. The user picks an array type, then an analysis type from the list
 * loaded for that array, and the view model registered in the Unity container under that
 * analysis's Value is exposed as AnalysisRegion. The constructor cleans the workflow environment,
 * loads data through IAnalysisData, subscribes to event-aggregator events on the UI thread and
 * applies the configured defaults; the library-path event repeats the loading. Setting
 * CurrentArrayType clears and then reselects CurrentAnalysisType. Every view swap goes through
 * UpdateAnalysisView, which disposes the old region, publishes AnalysisTypeChangedEvent and resets
 * WorkflowName. Submit publishes SubmitEvent with the workflow name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Zensaro.AnalysisApplication.Infrastructure;
using System.Windows.Input;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Zensaro.Common.Data.Configurations;
using Zensaro.WorkflowFramework;
using Utilities;
using Zensaro.Core.Common;
using System.IO;
using Zensaro.AnalysisApplication.AnalysisSetupWorkflowInfo;

namespace Zensaro.AnalysisApplication.AnalysisSetup.ViewModels
{
    public class AnalysisSetupViewModel : ViewModelBase, IViewModel, IDisposable
    {
        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;
        private readonly IRegionManager _regionManager;
        private readonly IModuleManager _moduleManager;
        private readonly AnalysisSetupView _view;
        /// <summary>
        /// Reason text from the last ControlStatusEvent; SubmitCommandFunction appends it to the
        /// warning shown when submit is refused.
        /// </summary>
        private string _canWorkflowSubmitMessage = string.Empty;
        /// <summary>
        /// Holds the workflow name typed before a switch between two analysis types, because the
        /// view swap overwrites WorkflowName; it is restored when an AnalysisDescription transfer
        /// arrives.
        /// </summary>
        private string _bufferworkflowname = string.Empty;
        /// <summary>
        /// Set when submit is refused and cleared only in the SubmitEnabled getter.
        /// </summary>
        private bool ClickSubmitWithIssues;
        private ArrayType _currentArrayType;
        private AnalysisType _currentAnalysisType;
        private string _workflowName = string.Empty;
        /// <summary>
        /// Readiness flag written only by ExchangeControlStatusHandler; false until the first
        /// ControlStatusEvent arrives.
        /// </summary>
        private bool _canWorkflowSubmit;
        private IAnalysisData _analysisData;
        private IIxmelorTransmiss _transmiss;
        /// <summary>
        /// Current analysis view model; UpdateAnalysisView disposes it before replacing it, and
        /// IsBusy, Message and Closing forward to it.
        /// </summary>
        private IViewModel _analysisRegion;        

        #region Public Properties

        public ArrayType CurrentArrayType
        {
            get { return _currentArrayType; }
            set
            {
                // An unchanged value returns early, so it neither notifies nor reloads the
                // analysis types and the current analysis selection survives.
                if (_currentArrayType == value) return;
                _currentArrayType = value;
                // AnalysisTypeEnabled and CancelEnabled are computed from CurrentArrayType, so
                // bound controls are told to re-read them too.
                OnPropertyChanged("CurrentArrayType",
                    "AnalysisTypeEnabled", "CancelEnabled");
                // Updates the analyses that depend on ArrayType
                OnArrayTypeChanged();
            }
        }

        public AnalysisType CurrentAnalysisType
        {
            get { return _currentAnalysisType; }
            set
            {
                try
                {
                    // This return leaves the whole setter, so no property-changed events are
                    // raised for an unchanged value.
                    if (_currentAnalysisType == value) return;
                    // When one analysis replaces another, the view is not swapped here. The swap
                    // waits until a MatchPairResult transfer comes back on KeepPairListEvent.
                    if ((_currentAnalysisType != null) && (value != null))
                    {
                        _bufferworkflowname = WorkflowName;
                        _currentAnalysisType = value;
                        // Asks KeepPairListEvent subscribers to delete the parameter pair; the
                        // reply is handled by KeepPairListEventEventHandler.
                        _eventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs { TransType = TransferType.DeleteParameterPair, SendContent = "KeepPair" });
                    }
                    else
                    {
                        // Changes to or from null swap the view at once. Clearing gives a null
                        // name, so the old region is disposed and none is resolved.
                        _currentAnalysisType = value;
                        // Updates the analysis view that depends on ArrayType/AnalysisType
                        UpdateAnalysisView();
                    }                  

                }
                catch (Exception ex)
                {
                    // Reached, for example, when UpdateAnalysisView cannot resolve a view model
                    // under the selected Value; the selection stays assigned but its DbName and
                    // Name are blanked.
                    _logger.Write(ex.Message, Category.Exception, Severity.Error);
                    IMessageBoxService messagebox = _container.Resolve<IMessageBoxService>().New();
                    messagebox.ShowError(string.Format(Properties.Resources.SelectionNotSupported, CurrentAnalysisType?.DisplayName, CurrentAnalysisType?.ArrayType));
                    if (CurrentAnalysisType != null) { CurrentAnalysisType.DbName = string.Empty; CurrentAnalysisType.Name = string.Empty; }
                }

                // Raised after either path and after the catch, so bindings refresh even when the
                // view could not be built.
                OnPropertyChanged("CurrentAnalysisType", "CancelEnabled");
                OnPropertyChanged("SubmitEnabled");
            }
        }

        private void KeepPairListEventEventHandler(TransferEventArgs args)
        {
            if(args.TransType.Equals(TransferType.MatchPairResult))
            {
                // Performs the view swap deferred by the setter, then republishes the received
                // PairParameter as MatchPair once the new region exists.
                UpdateAnalysisView();               
                PairParameter paraPair = args.SendContent as PairParameter;
                if (paraPair != null)
                {
                    _eventAggregator.GetEvent<KeepPairListEvent>().Publish(new TransferEventArgs { TransType = TransferType.MatchPair, SendContent = paraPair });
                }
            }
            else if(args.TransType.Equals(TransferType.AnalysisDescription))
            {
                // UpdateAnalysisView reset WorkflowName to the configured default, so the name
                // buffered before the switch is put back.
                WorkflowName = _bufferworkflowname;
            }
        }

        public string WorkflowName
        {
            get { return _workflowName; }
            set
            {
                if (value != _workflowName)
                {                   
                    _workflowName = value;
                    // SubmitEnabled depends on the name only through notification timing, so both
                    // are refreshed together.
                    OnPropertyChanged("WorkflowName", "SubmitEnabled");
                }
            }
        }

        public IViewModel AnalysisRegion
        {
            get { return _analysisRegion; }

            set
            {
                _analysisRegion = value;
                // No equality check: every assignment, including the null set during disposal,
                // notifies.
                OnPropertyChanged("AnalysisRegion");
            }
        }

        public ObservableCollection<ArrayType> ArrayTypeCollection { get; private set; }

        public ObservableCollection<AnalysisType> AnalysisTypeCollection { get; private set; }

        public ICommand SubmitCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }



        /// <summary>
        /// True only when a ControlStatusEvent reported readiness and both selections are set.
        /// </summary>
        private bool CanSubmitEnalbed
        {
            get { return _canWorkflowSubmit && (CurrentArrayType != null) && (CurrentAnalysisType != null); }
        }


        /// <summary>
        /// Check if all required parameters values are filled in order to
        ///  enable submit button
        /// </summary>
        /// <returns>If requires are all filled, return true; else return flase</returns>
        public bool SubmitEnabled
        {
            get
            {
				if (CurrentAnalysisType != null)
				{
					// For these three module values the button is always enabled, even if
					// CanSubmitEnalbed is false. Clicking then runs the refusal path of
					// SubmitCommandFunction and shows the warning.
					if (CurrentAnalysisType.Value.Equals("OncoSingleSampleModule")
						|| CurrentAnalysisType.Value.Equals("OncoRefModelGenerationModule")
						|| CurrentAnalysisType.Value.Equals("OncoSingleSamplePairModule"))
					{
						if (CanSubmitEnalbed && ClickSubmitWithIssues)
							ClickSubmitWithIssues = false;

						return true;
					}
				}

				// Every other analysis, or no analysis, uses the strict readiness rule.
				return CanSubmitEnalbed;
            }
        }

        public bool CancelEnabled
        {
            get { return (CurrentArrayType != null) && (CurrentAnalysisType != null); }
        }

        public bool AnalysisTypeEnabled
        {
            get { return CurrentArrayType != null; }
        }

        #endregion Public Properties


        #region Constructor

        public AnalysisSetupViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            // The logger comes from the static DIContainer under the text-logger key, not from the
            // injected container.
            _logger = DIContainer.Resolve<ILogger>(IxmelorResource.TextLoggerKey);
            _regionManager = regionManager;
            _moduleManager = container.Resolve<IModuleManager>();
            _eventAggregator = eventAggregator;
            // The view is created with this instance as DataContext before any data is loaded, so
            // its bindings first see empty collections.
            _view = new AnalysisSetupView { DataContext = this };
            _container = container;
            SubmitCommand = new GenericCommand(SubmitCommandFunction);
            CancelCommand = new GenericCommand(CancelCommandFunction);
            _transmiss = container.Resolve<IIxmelorTransmiss>();
            _analysisData = container.Resolve<IAnalysisData>();
            bool isAppClose = false;
            IList<string> errorMessageList = new List<string>();

            //need validate registry include workflow item have in workflow db
            string wkfDbPath = UtilitiesHelper.GetConfigWorkflowDBPath(_transmiss.AWConfigurationFullName);
            ValidateExistingWorkflows validateWorkflow = new ValidateExistingWorkflows(_transmiss.SystemConfigurationFullName, wkfDbPath, this._logger);
            // Cleanup errors go into the same list that InitializeDataContent then adds to, so
            // both sets reach _transmiss.ErrorMessageList.
            validateWorkflow.CleanAWEnvironment(_transmiss.AWConfigurationFullName, ref errorMessageList);

            _analysisData.InitializeDataContent(_transmiss.UserSettingsFilePath, _transmiss.SystemConfigurationFullName,
                _transmiss.AWConfigurationFullName, _transmiss.LibraryPath, ref isAppClose, ref errorMessageList);

            // The close flag and errors are only stored on the shared transmiss object; this class
            // does not act on them.
            _transmiss.IsAppClose = isAppClose;
            _transmiss.ErrorMessageList = errorMessageList;
            ArrayTypeCollection = _analysisData.ArrayTypeCollection();
            WorkflowName = GetDefaultWorkflowNameChasSystem();

            // Handlers run on the UI thread, and the third argument makes Prism keep a strong
            // reference to this subscriber.
            _eventAggregator.GetEvent<ControlStatusEvent>().Subscribe(this.ExchangeControlStatusHandler, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<ConfigurationCheckEvent>().Subscribe(this.ConfigCheckEventHandler, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<UserSettingChangeEvent>().Subscribe(this.UserSettingChangeEventHandler, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<SubmitCallBackEvent>().Subscribe(this.SubmitCallBackEventHandler, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<LibraryPathChangedEvent>().Subscribe(this.LibraryPathChangedEventHandler, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<KeepPairListEvent>().Subscribe(this.KeepPairListEventEventHandler, ThreadOption.UIThread, true);
            string defaultArrayType = _analysisData.DefaultArrayType;
            if (!string.IsNullOrEmpty(defaultArrayType))
            {
                // Matched by Value; no match gives null. A non-null result runs
                // OnArrayTypeChanged, which may already select and show an analysis.
                this.CurrentArrayType = ArrayTypeCollection.Where(a => a.Value == defaultArrayType).FirstOrDefault();
            }

            string analysisType = _analysisData.DefaultAnalysisType;
            // With no default array match or no default analysis name, the region is built from
            // the system configuration's default analysis type key. Because CurrentAnalysisType
            // may be null, AnalysisTypeChangedEvent then carries null.
            if (this.CurrentArrayType == null || string.IsNullOrEmpty(analysisType))
            {
                string analysisViewType = this.GetConfigurationValue(_transmiss.SystemConfigurationFullName, IxmelorResource.ConfigureDefaultAnalysisType);
                this.UpdateAnalysisView(analysisViewType);
            }
        }
        #endregion Constructor

        #region Event Handlers

        private void ExchangeControlStatusHandler(TransferEventArgs transArgs)
        {
            // SendContent must be a boxed bool; any other content makes the cast throw.
            _canWorkflowSubmit = (bool)transArgs.SendContent;
            _canWorkflowSubmitMessage = transArgs.Message;
            OnPropertyChanged("SubmitEnabled");
        }

        private void ConfigCheckEventHandler(TransferEventArgs transArgs)
        {
            // Only the exact strings "Enabled" and "Disabled" toggle the view; any other content
            // leaves IsEnabled as it is.
            if (transArgs.SendContent.ToString().Equals("Enabled"))
            {
                _view.IsEnabled = true;
            }
            else if (transArgs.SendContent.ToString().Equals("Disabled"))
            {
                _view.IsEnabled = false;
            }
        }
        private void UserSettingChangeEventHandler(TransferEventArgs transArgs)
        {
            if (transArgs != null)
            {
                // Only a true payload reloads the defaults; false or null arguments change
                // nothing.
                bool result = (bool)transArgs.SendContent;
                if (result)
                {
                    ResetUserSetting(false);
                }
            }
        }

        private void SubmitCallBackEventHandler(TransferEventArgs transArgs)
        {
            // After a submit completes, the name returns to the configured default.
            ResetWorkflowName();
        }

        /// <summary>
        /// In case reseting library path
        /// </summary>
        /// <param name="libraryPath"></param>
        private void LibraryPathChangedEventHandler(string libraryPath)
        {
            // Both services are resolved again so that the reload reads the new library path.
            // Errors from this reload are handed on as at startup.
            _transmiss = _container.Resolve<IIxmelorTransmiss>();
            _analysisData = _container.Resolve<IAnalysisData>();
            bool isAppClose = false;
            IList<string> errorMessageList = new List<string>();            
            _analysisData.InitializeDataContent(_transmiss.UserSettingsFilePath, _transmiss.SystemConfigurationFullName,
                _transmiss.AWConfigurationFullName, _transmiss.LibraryPath, ref isAppClose, ref errorMessageList);
            _transmiss.IsAppClose = isAppClose;
            _transmiss.ErrorMessageList = errorMessageList;
            ArrayTypeCollection = _analysisData.ArrayTypeCollection();
            // ArrayTypeCollection's setter raises no notification, so the reloaded list is
            // announced here.
            OnPropertyChanged("ArrayTypeCollection");
            string defaultArrayType = _analysisData.DefaultArrayType;
            if (!string.IsNullOrEmpty(defaultArrayType))
            {
                // Unlike the constructor, the workflow-environment cleanup is not repeated before
                // this reselection.
                this.CurrentArrayType = ArrayTypeCollection.Where(a => a.Value == defaultArrayType).FirstOrDefault();
            }
            string analysisType = _analysisData.DefaultAnalysisType;
            if (this.CurrentArrayType == null || string.IsNullOrEmpty(analysisType))
            {
                string analysisViewType = this.GetConfigurationValue(_transmiss.SystemConfigurationFullName, IxmelorResource.ConfigureDefaultAnalysisType);
                this.UpdateAnalysisView(analysisViewType);
            }
        }
        #endregion Event Handlers

        #region Public Methods
        private string GetDefaultWorkflowNameChasSystem()
        {
            // Resolves transmiss again from the container instead of using the _transmiss field.
            IIxmelorTransmiss sourceTransmiss = _container.Resolve<IIxmelorTransmiss>();
            string defaultWorkflowName = GetConfigurationValue(sourceTransmiss.SystemConfigurationFullName, IxmelorResource.ConfigWorkflowNameChassystem);
            // The system configuration key wins. Only a null or empty value falls back to the
            // application configuration key, and that result may itself be empty.
            if (string.IsNullOrEmpty(defaultWorkflowName))
            {
                defaultWorkflowName = GetConfigurationValue(sourceTransmiss.AWConfigurationFullName, IxmelorResource.ConfigWorkflowNameAnalysisapp);
            }
            return defaultWorkflowName;
        }

        private string GetConfigurationValue(string configurationPath, string key)
        {
            // Opens the configuration at the given path (second argument false) and reads one key.
            IConfigurationAccess configAccess = ConfigurationAccess.GetConfigurationInstance(configurationPath, false);
            return configAccess.GetValue(key);            
        }

        /// <summary>
        /// get current analysis value for update view
        /// </summary>
        private void UpdateAnalysisView()
        {
            // A null selection yields a null name, which only disposes the current region.
            string analysisViewType = CurrentAnalysisType!=null?CurrentAnalysisType.Value:null;
            UpdateAnalysisView(analysisViewType);
        }

        /// <summary>
        /// update analysis view
        /// </summary>
        /// <param name="analysisType">Picard,CNAnalysis</param>
        private void UpdateAnalysisView(string analysisType)
        {
            if (AnalysisRegion != null)
            {
                // The old region is disposed and cleared first. If the following Resolve throws,
                // AnalysisRegion stays null.
                AnalysisRegion.Dispose();
                AnalysisRegion = null;
            }
            if (analysisType != null)
            {
                // The string is a Unity registration name for an IViewModel, such as an analysis
                // Value or the configured default.
                AnalysisRegion = _container.Resolve<IViewModel>(analysisType);
            }

            // Publishes the selected AnalysisType object, not the string used for resolving, so
            // listeners can receive null while a default view is shown.
            _eventAggregator.GetEvent<AnalysisTypeChangedEvent>().Publish(CurrentAnalysisType);

            // Each view swap discards a typed workflow name; the KeepPair path restores it from
            // _bufferworkflowname.
            ResetWorkflowName();
        }


        private void ResetWorkflowName()
        {
            WorkflowName = GetDefaultWorkflowNameChasSystem();
        }

        private void OnArrayTypeChanged()
        {
            // Resets CurrentAnalysisType
            this.CurrentAnalysisType = null;

            // Updates analysis type collection
            if (this.CurrentArrayType != null)
            {
                // The list is keyed by the array type's Value and replaces the previous list
                // wholesale.
                this.AnalysisTypeCollection = _analysisData.AnalysisDataCollection(this.CurrentArrayType.Value);
                OnPropertyChanged("AnalysisTypeCollection");
                if (this.AnalysisTypeCollection != null)
                {
                    // If only one available analysis setup, don't prompt user for selection
                    if (this.AnalysisTypeCollection.Count == 1)
                    {
                        this.CurrentAnalysisType = AnalysisTypeCollection.FirstOrDefault();
                    }
                    else
                    {
                        IUserSettingsUtils userSettingUtils = _container.Resolve<IUserSettingsUtils>();
                        UserSetting userSetting;
                        // With several choices, the analysis whose DbName equals the latest
                        // workflow stored in user settings for this array is preselected; no match
                        // leaves it null.
                        string workflowScript = userSettingUtils.GetLatestWorkflowForArray(_container, CurrentArrayType.Value, out userSetting);
                        this.CurrentAnalysisType = AnalysisTypeCollection.FirstOrDefault(p => p.DbName.Equals(workflowScript));
                    }
                }
                // With no selection (empty list, no stored match or a null list) the configured
                // default view is shown instead.
                if (this.CurrentAnalysisType == null)
                {
                    string analysisViewType = this.GetConfigurationValue(_transmiss.SystemConfigurationFullName, IxmelorResource.ConfigureDefaultAnalysisType);
                    this.UpdateAnalysisView(analysisViewType);
                }
            }
        }

        public string GetWorkflowScriptForArray()
        {
            IUserSettingsUtils userSettingUtils = _container.Resolve<IUserSettingsUtils>();
            UserSetting userSetting;
            // Needs CurrentArrayType to be set. The user-settings workflow is preferred.
            string workflowScript = userSettingUtils.GetLatestWorkflowForArray(_container, CurrentArrayType.Value, out userSetting);
            if (string.IsNullOrEmpty(workflowScript))
            {
                // Fallback: the library path joined with the DbName of the first analysis type
                // whose ArrayType equals the current array's Value.
                workflowScript = Path.Combine(_transmiss.LibraryPath, AnalysisTypeCollection.Where(p => p.ArrayType.Equals(CurrentArrayType.Value)).FirstOrDefault().DbName);
            }
            return workflowScript;
        }

        private void SubmitCommandFunction()
        {
            if (!this.CanSubmitEnalbed)
            {
				ClickSubmitWithIssues = true;
                string unfilledValue = string.Empty;
                if (CurrentArrayType == null)
                {
                    // Each resource format receives the message built so far as its argument. So
                    // with both selections missing, the analysis-type text wraps the array-type
                    // text, and any readiness message is appended.
                    unfilledValue = String.Format(AnalysisSetupResource.ArrayTypeIsNull, unfilledValue);

                }
                if (CurrentAnalysisType == null)
                {
                    unfilledValue = String.Format(AnalysisSetupResource.AnalysisTypeIsNull, unfilledValue);
                }
                if (!string.IsNullOrEmpty(_canWorkflowSubmitMessage))
                {
                    unfilledValue = string.Format("{0}{1}", unfilledValue, _canWorkflowSubmitMessage);
                }
                IMessageBoxService messagebox = _container.Resolve<IMessageBoxService>().New();
                messagebox.ShowWarning(unfilledValue);
            }
            else
            {
				// Sends the raw field value; SubmitCallBackEventHandler later resets the name.
				if (CurrentAnalysisType != null)
					_eventAggregator.GetEvent<SubmitEvent>().Publish(_workflowName);
				else
                {
                    IMessageBoxService messagebox = _container.Resolve<IMessageBoxService>().New();
                    messagebox.ShowWarning(Properties.Resources.MessageSelectAnalysisType);
                }
            }
        }

        private void CancelCommandFunction()
        {
            ResetUserSetting(true);
        }


        private void ResetUserSetting(bool cancelAction)
        {
            if (ArrayTypeCollection != null)
            {
                // Defaults are matched against the array type's Name here. Changing the array type
                // runs OnArrayTypeChanged, which reloads AnalysisTypeCollection before the next
                // step reads it.
                this.CurrentArrayType = ArrayTypeCollection.Where(a => a.Name == _analysisData.DefaultArrayType).FirstOrDefault();
            }

            if (this.AnalysisTypeCollection != null)
            {
                // Overrides whatever OnArrayTypeChanged selected with the analysis matching both
                // the default Value and the default NAVersion; no match gives null.
                this.CurrentAnalysisType = this.AnalysisTypeCollection.Where(a => a.Value == _analysisData.DefaultAnalysisType && a.NAVersion==_analysisData.DefaultNAVersion).FirstOrDefault();
            }

            // Rebuilds the region from the final selection even when neither selection changed.
            UpdateAnalysisView();
        }
        #endregion Public Methods


        #region IViewModel Members

        public bool IsBusy
        {
            // With no region loaded the screen reports not busy and an empty message.
            get { return AnalysisRegion == null ? false : AnalysisRegion.IsBusy; }
        }

        public string Message
        {
            get { return AnalysisRegion == null ? string.Empty : AnalysisRegion.Message; }
        }

        /// <summary>
        /// Only the current region is notified; this class does no closing work of its own.
        /// </summary>
        public void Closing()
        {
            if (AnalysisRegion != null)
            {
                AnalysisRegion.Closing();
            }
        }

        /// <summary>
        /// The single view instance created in the constructor, with this view model as its
        /// DataContext.
        /// </summary>
        public object View
        {
            get { return _view; }
        }

        #endregion
    }
}

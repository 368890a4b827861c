/*
 * Prism module that registers two shared services in the Unity container and, when the module
 * catalog initializes it, shows the analysis setup view in the main region. The constructor
 * resolves the region manager and event aggregator, then registers the services. Initialize reuses
 * an existing view named "AnalysisSetupModule" if one is present, so repeated activation does not
 * add duplicates.
 */
using Microsoft.Practices.Unity;

using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Events;

using Zensaro.WorkflowFramework;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.AnalysisApplication.AnalysisSetup.ViewModels;

namespace Zensaro.AnalysisApplication.AnalysisSetup
{
    [Module(ModuleName = "AnalysisSetupModule")]
   
    public class AnalysisSetupModule : IModule
    {
        #region Global Declarations

        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private Zensaro.Core.Common.ILogger _logger;

        #endregion

        #region Constructor

        public AnalysisSetupModule(IUnityContainer container)
        {
            _container = container;
            _regionManager = container.Resolve<IRegionManager>();
            _eventAggregator = container.Resolve<IEventAggregator>();
            // Registering in the constructor makes both mappings available before Initialize
            // builds the view model.
            RegisterTypesAndServices();

            // The logger comes from the static DIContainer, not the injected container, selected
            // by a resource-defined key.
            _logger = DIContainer.Resolve<Zensaro.Core.Common.ILogger>(Utilities.IxmelorResource.TextLoggerKey);
        }

        #endregion

        #region IModule Members

        public void Initialize()
        {
            ActivateView();
        }

        #endregion

        #region Private Methods

        private void RegisterTypesAndServices()
        {
            // ContainerControlledLifetimeManager makes these singletons per container, so every
            // resolver shares one analysis data instance.
            _container.RegisterType<IAnalysisData, AnalysisData>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IUserSettingsUtils, UserSettingsUtils>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Add this module views to region manager.
        /// </summary>

        private void ActivateView()
        {
            IRegion mainRegion = _regionManager.Regions["MainRegion"];

            object mainView = mainRegion.GetView("AnalysisSetupModule");
            // A view is only created and added when none is registered under that name.
            if (mainView == null)
            {
                AnalysisSetupViewModel analysisSetupView = new AnalysisSetupViewModel(_container, _regionManager, _eventAggregator);
                mainView = analysisSetupView.View;
                mainRegion.Add(mainView, "AnalysisSetupModule");
            }
            // Activation runs whether the view was just added or already existed.
            mainRegion.Activate(mainView);
        }
        #endregion
    }
}

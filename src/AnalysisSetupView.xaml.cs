/*
 * Code-behind for the analysis setup user control; its constructor only loads the XAML-defined
 * content, with no further logic.
 */
using System.Windows;
using System.Windows.Controls;
using Zensaro.AnalysisApplication.AnalysisSetup.ViewModels;

namespace Zensaro.AnalysisApplication.AnalysisSetup
{
    /// <summary>
    /// Interaction logic for AnalysisSetupView.xaml
    /// </summary>
    public partial class AnalysisSetupView : UserControl
    {
        public AnalysisSetupView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind that creates the view model from the organisation id, the organisation name and the
 * server URL, and sets it as the DataContext. It forwards the Loaded event and three button clicks
 * to the view model. The constructor may make a synchronous OData request when the organisation
 * data is not yet cached.
 */
using System.Windows;
using System.Windows.Controls;

using TelriNia.Xrm.PowerPack;

namespace TelriNia.Xrm.PowerPack.PowerSurveyConfiguration
{
    public partial class MainPage : UserControl
    {
        private PowerSurveyConfigurationViewModel _viewModel;

        public MainPage()
        {
            InitializeComponent();

            // With false, earlier cached organisation data is reused instead of being read again.
            OrganizationData organization = ServerUtility.GetOrganizationData(false);
            _viewModel = new PowerSurveyConfigurationViewModel(organization.Id.ToString(), organization.Name, ServerUtility.GetServerUrl());
            this.DataContext = _viewModel;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The registration is read on Loaded, after the DataContext is set, so its results
            // reach bound controls.
            _viewModel.RetrieveRegistration();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveSetup();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Submit();
        }

        private void btnUnsubscribe_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Unsubscribe();
        }
    }
}

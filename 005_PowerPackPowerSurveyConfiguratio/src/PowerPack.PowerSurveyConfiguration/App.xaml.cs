using System.Windows;

namespace TelriNia.Xrm.PowerPack.PowerSurveyConfiguration
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;

            InitializeComponent();
        }

        /// <summary>
        /// Keeps the init parameters (LicenceServerUrl) as application resources and shows the main page.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.InitParams != null)
            {
                foreach (var parms in e.InitParams)
                {
                    this.Resources.Add(parms.Key, parms.Value);
                }
            }

            this.RootVisual = new MainPage();
        }
    }
}

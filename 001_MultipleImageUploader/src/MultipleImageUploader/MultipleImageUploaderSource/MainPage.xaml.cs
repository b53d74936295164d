/*
 * Hosts the image control and connects its add, delete and other-action events to the async image
 * service and to the host page's script. On load it reads select mode from the application
 * resources, which App fills from the init parameters, and requests the image list for the current
 * organisation. Each save or delete completion shows any error and then requests the list again.
 * The retrieve completion fills the control and moves it to the Normal state. The control's State
 * field tracks which request is pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using MultipleImageUploader.TelriNia.Services.GetSetImages;
using TelriNia.Xrm.PowerPack;
using System.ServiceModel;
using System.ServiceModel.DomainServices.Client;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using MultipleImageUploader.Controls;
using System.Windows.Threading;
using System.Windows.Browser;
using System.Json;
using System.Linq;

namespace MultipleImageUploader
{
    public partial class MainPage : UserControl
    {
        private ObservableCollection<ImageItem> imagesCol;
        private ImageClient imgClient;
        /// <summary>
        /// Written only by FinishLoadImages.
        /// </summary>
        private string _imageCrmOrg = "";
        /// <summary>
        /// Organisation id as text, sent with every retrieve, save and delete call.
        /// </summary>
        private string _crmOrgId = "";

       
        public MainPage()
        {
            InitializeComponent();

            imagesCol = new ObservableCollection<ImageItem>();
            ImageControl.Loaded += new RoutedEventHandler(_mic_Loaded);
            ImageControl.OnAddClick += new MultipleImageUploader.Controls.MultipleImageControl.OnActionClickDelegate(_mic_OnAddClick);
            ImageControl.OnDeleteClick += new MultipleImageUploader.Controls.MultipleImageControl.OnActionClickDelegate(_mic_OnDeleteClick);
            ImageControl.OnOtherActionClick += new MultipleImageUploader.Controls.MultipleImageControl.OnActionClickDelegate(_mic_OnOtherActionClick);

            // When the server URL contains the test page name, the client is built in code against
            // a local endpoint instead of using the default configuration.
            if (!ServerUtility.GetServerUrl().Contains("MultipleImageUploaderPage.html"))
                imgClient = new MultipleImageUploader.TelriNia.Services.GetSetImages.ImageClient();
            else
            {
                // Message and buffer limits are raised to Int32.MaxValue so that large image
                // payloads are not rejected.
                var binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
                binding.MaxReceivedMessageSize = Int32.MaxValue;
                binding.MaxBufferSize = Int32.MaxValue;
                var address = new System.ServiceModel.EndpointAddress("http://localhost:297/ImageService.svc");
                imgClient = new MultipleImageUploader.TelriNia.Services.GetSetImages.ImageClient(binding, address);
            }
            
            imgClient.RetrieveCompleted += new EventHandler<MultipleImageUploader.TelriNia.Services.GetSetImages.RetrieveCompletedEventArgs>(imgClient_RetrieveCompleted);
            imgClient.SaveCompleted += new EventHandler<MultipleImageUploader.TelriNia.Services.GetSetImages.SaveCompletedEventArgs>(_imgClient_SaveCompleted);
            imgClient.DeleteCompleted += new EventHandler<MultipleImageUploader.TelriNia.Services.GetSetImages.DeleteCompletedEventArgs>(_imgClient_DeleteCompleted);

           
            // Runs in the constructor, so the id is already set by the time the Loaded handler
            // starts the first retrieve.
            var orgData = ServerUtility.GetOrganizationData(false);
            _crmOrgId = orgData.Id.ToString();
        }

        private void _mic_Loaded(object sender, RoutedEventArgs e)
        {
            // Select mode is turned on only when the resource exists and converts to true;
            // otherwise the control keeps its own default.
            if (Application.Current.Resources["IsInSelectMode"] != null)
            {
                if (Convert.ToBoolean( Application.Current.Resources["IsInSelectMode"]))
                {
                    ImageControl.IsInSelectMode = true;
                }
            }

            // Set before the request goes out; imgClient_RetrieveCompleted resets it to Normal on
            // success.
            ImageControl.State = MultipleImageUploaderStates.Retrieve;                


            var userstates = "";
            imgClient.RetrieveAsync(_crmOrgId, true, userstates);
        }

        void _mic_OnOtherActionClick(object sender, ActionEventArgs e)
        {
            if (e.Action == ClickAction.Select)
            {
                 // For Select, the script also receives the name of the first selected image;
                 // other actions send only the action name.
                 HtmlPage.Window.Invoke("OnImageAction", new string[] { e.Action.ToString(),((ImageItem)ImageControl.SelectedImages[0]).Name });
            }
            else
            {
                HtmlPage.Window.Invoke("OnImageAction", new string[] { e.Action.ToString() });
            }
        }

        void _imgClient_DeleteCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
             // Even after an error, the list is fetched again so the control shows what the server
             // actually holds.
             if (e.Error != null)
                 MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK);
             var userstates = "";
             imgClient.RetrieveAsync(_crmOrgId, true, userstates);
             ImageControl.State = MultipleImageUploaderStates.Retrieve;
        }

        void _mic_OnDeleteClick(object sender, ActionEventArgs e)
        {
            // Unlike add, delete does not change the control's state; the completion handler sets
            // it to Retrieve.
            imgClient.DeleteAsync(_crmOrgId, e.Images);
        }

        void _imgClient_SaveCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK);
            var userstates = "";
            imgClient.RetrieveAsync(_crmOrgId, true, userstates);
            ImageControl.State = MultipleImageUploaderStates.Retrieve;
        }

        void _mic_OnAddClick(object sender, ActionEventArgs e)
        {
            var userstates = "";
            imgClient.SaveAsync(_crmOrgId, e.Images, userstates);
            // Add marks the control as waiting for the save; _imgClient_SaveCompleted then moves
            // it to Retrieve.
            ImageControl.State = MultipleImageUploaderStates.Add;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void imgClient_RetrieveCompleted(object sender, MultipleImageUploader.TelriNia.Services.GetSetImages.RetrieveCompletedEventArgs e)
        {
            // On a transport error or a service-reported error log, the handler returns early and
            // leaves the control in the Retrieve state with its old images.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK);
                return;
            }

            // The service can report a failure in Errorlog without setting Error, so both are
            // checked.
            if (!string.IsNullOrEmpty(e.Errorlog))
            {
                MessageBox.Show(e.Errorlog, "Error", MessageBoxButton.OK);
                return;
            }

            // The collection from the service replaces the local one and becomes the control's
            // items source.
            imagesCol = e.Result;
            ImageControl.ImagesSource = imagesCol;
            ImageControl.State = MultipleImageUploaderStates.Normal;
        }
        private void LoadImages()
        {
            try
            {
                string entityName = "new_setimages";
                // Reads the new_setimages entity synchronously and then casts its properties
                // directly; a missing or wrongly typed property throws and ends up in
                // ProcessError.
                var image = CrmODataService.RetrieveMultipleSync(entityName);

                string fileName = (string)image.GetProperty("new_image");
                string orgId = (string)image.GetProperty("new_orgid");
                bool isDefault = (bool)image.GetProperty("new_isdefault");
                this.FinishLoadImages(fileName, isDefault, orgId);
            }
            catch (Exception err)
            {
                this.ProcessError(err);
            }
        }
        /// <summary>
        /// Keeps the organisation of the images read by LoadImages.
        /// </summary>
        private void FinishLoadImages(string fileName, bool isDefault, string orgId)
        {
            _imageCrmOrg = orgId;
        }
        private void ProcessError(Exception ex)
        {
            // Shows the exception's message and only the first inner exception's message, without
            // stack traces, unlike Helper.ConvertToString.
            string error = "Exception: " + ex.Message;
            if (ex.InnerException != null)
            {
                error = error + "," + "InnerException: " + ex.InnerException.Message;
            }
            this.ShowMessage(error);
        }
        private void ShowMessage(string msg)
        {
            MessageBox.Show(msg);
        }
    }
}

/*
 * A view model for a grid of survey questions that loads, sorts, filters, saves and deletes them
 * through asynchronous organization service calls. RetrieveEntityMetaData is the entry point: its
 * callback records the entity's display name and type code, starts loading an icon, and then
 * queues getSurveyQuestion on the UI thread. That query's callback maps each record to a
 * SurveyQuestionEntity, then marshals the list to AssignRecordToGridSource, which wraps it in a
 * sorted, filtered PagedCollectionView. Save and delete are handed to DatabaseOperations, and its
 * status event triggers a full reload except after a successful single update. Service callbacks
 * run off the UI thread, so RaisePropertyChanged and the grid updates are sent through the
 * dispatcher.
 */
using TelriNia.Xrm.OrganizationService;
using TelriNia.Xrm.PowerPack.Create_Survey_Question.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using ImageTools;


namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
        private IOrganizationService _organizationService;
        private DatabaseOperations _databaseOperation;
        /// <summary>
        /// Set only by extendedImage_LoadingCompleted, on the UI thread, and copied into each
        /// record as it is built. Records built before the icon finishes loading keep whatever
        /// value was here at that moment.
        /// </summary>
        private ExtendedImage Image;
        /// <summary>
        /// Stays null unless the metadata supplies a small icon name or the entity is a built-in
        /// one with a positive type code, and it is only loaded when it is not null.
        /// </summary>
        private string imageURL = null;
        private SurveyQuestionEntity _selectedQuestion;
        private Guid questionFilterGUID;
        public SurveyQuestionEntity SelectedQuestion
        {
            get { return _selectedQuestion; }
            set { _selectedQuestion = value; RaisePropertyChanged("SelectedQuestion"); }
        }
        /// <summary>
        /// Guid.Empty shows every record, and any other value keeps only records whose
        /// Survey_Question.Id matches it. The setter neither raises a change nor refreshes the
        /// view, so the new value only applies once the view's filter runs again.
        /// </summary>
        public Guid QuestionFilterGUID
        {
            get { return questionFilterGUID; }
            set { questionFilterGUID = value; }
        }

        

        private int? display_Order_Counter;
        /// <summary>
        /// Holds the highest Display_Order among the loaded records, or 0 when none has a value.
        /// AssignRecordToGridSource resets it on every load.
        /// </summary>
        public int? Display_Order_Counter
        {
            get { return display_Order_Counter; }
            set { display_Order_Counter = value; }
        }


        private SurveyQuestionMetaData _surveyQuestionInformation = new SurveyQuestionMetaData();
        public SurveyQuestionMetaData SurveyQuestionInformation
        {
            get { return _surveyQuestionInformation; }
            set { _surveyQuestionInformation = value; }
        }

        private string _satisfaction_Survey_Id = string.Empty;
        /// <summary>
        /// Inserted as the value of the satisfaction survey condition in getSurveyQuestion, so it
        /// must be set before the query is built.
        /// </summary>
        public string Satisfaction_Survey_Id
        {
            get { return _satisfaction_Survey_Id; }
            set { _satisfaction_Survey_Id = value; RaisePropertyChanged("Satisfaction_Survey_Id"); }
        }


        #region Propeties
        private Visibility _progressBarVisibility = Visibility.Collapsed;
        public Visibility ProgressBarVisibility
        {
            get { return _progressBarVisibility; }
            set { _progressBarVisibility = value; RaisePropertyChanged("ProgressBarVisibility"); }
        }

        private Visibility _datagridVisibility = Visibility.Visible;
        public Visibility DatagridVisibility
        {
            get { return _datagridVisibility; }
            set { _datagridVisibility = value; RaisePropertyChanged("DatagridVisibility"); }
        }

        private bool _isToolbarButtonEnabled = false;
        public bool IsToolbarButtonEnabled
        {
            get { return _isToolbarButtonEnabled; }
            set { _isToolbarButtonEnabled = value; RaisePropertyChanged("IsToolbarButtonEnabled"); }
        }

        private PagedCollectionView _surveyQuestionsRecords;
        public PagedCollectionView SurveyQuestionsRecords
        {
            get
            {
                return _surveyQuestionsRecords;
            }
            set
            {
                _surveyQuestionsRecords = value;

                RaisePropertyChanged("SurveyQuestionsRecords");
            }
        }

        /// <summary>
        /// Has no setter, so code that replaces SurveyQuestionsRecords raises this name itself. For
        /// example, a view of 5 items gives "Records Loaded (5)", while a null or empty view gives
        /// an empty string.
        /// </summary>
        public String RecordCountText
        {
            get
            {
                if (this.SurveyQuestionsRecords != null)
                {
                    if (this.SurveyQuestionsRecords.Count > 0)
                        return "Records Loaded (" + this.SurveyQuestionsRecords.Count + ")";
                }

                return string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Subscribes to the DatabaseOperations status event so that finished saves and deletes
        /// reload or settle the grid. SelectedQuestion starts as an empty entity rather than null.
        /// </summary>
        public MainViewModel()
        {
            this.RaisePropertyChanged("RecordCountText");

            this.IsToolbarButtonEnabled = false;

            _databaseOperation = new DatabaseOperations();
            _databaseOperation.evtMessage += new DatabaseOperations.OperationStatus(_databaseOperation_evtMessage);

            SelectedQuestion = new SurveyQuestionEntity();
        }

        /// <summary>
        /// Swaps in an empty view so that the grid shows no rows while a reload runs, and resets
        /// the count text to empty.
        /// </summary>
        public void ClearStoreViewModels()
        {
            this.SurveyQuestionsRecords = new PagedCollectionView(new ObservableCollection<ResultItem>());
            this.RaisePropertyChanged("RecordCountText");

        }
        
        #region INotifyPropertychanged properties
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called both from UI code and from service callbacks on background threads. When the
        /// caller is off the UI thread, the event is queued on the dispatcher so bindings update
        /// there; otherwise it is raised at once.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                if (null != Deployment.Current.Dispatcher && !Deployment.Current.Dispatcher.CheckAccess())
                    Deployment.Current.Dispatcher.BeginInvoke(() => { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); });
                else
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Retrieve Questions
        /// <summary>
        /// Builds a distinct FetchXml query for records of the current satisfaction survey whose
        /// statecode is 0, sorted by display order, and starts it asynchronously. The progress bar
        /// stays visible until getSurveyQuestionCompleted finishes.
        /// </summary>
        public void getSurveyQuestion()
        {
            string FetchXml = string.Format("<fetch version='1.0' output-format='xml-platform' mapping='logical' distinct='true' >");
            FetchXml += string.Format("<entity name='{0}'>", SurveyQuestionHelper.EntityName);
            FetchXml += string.Format("<attribute name='{0}' />", SurveyQuestionHelper.Primary_Id);
            FetchXml += string.Format("<attribute name='{0}' />", SurveyQuestionHelper.fn_CreatedOn);
            FetchXml += string.Format("<attribute name='{0}' />", SurveyQuestionHelper.fn_Display_Order);
            FetchXml += string.Format("<attribute name='{0}' />", SurveyQuestionHelper.fn_Question_Id);

            FetchXml += string.Format("<order attribute='{0}' descending='false' />", SurveyQuestionHelper.fn_Display_Order);
            FetchXml += "<filter type='and'>";
            FetchXml += string.Format("<condition attribute='statecode' operator='eq' value='{0}' />", 0);
            FetchXml += string.Format("<condition attribute='{0}' operator='eq' value='{1}' />", SurveyQuestionHelper.fn_Satisfaction_Survey_Id, Satisfaction_Survey_Id);
            FetchXml += "</filter>";
            FetchXml += "</entity>";
            FetchXml += "</fetch>";

            var fetchExpression = new FetchExpression();
            fetchExpression.Query = FetchXml;

            _organizationService = ServiceUtility.GetSoapService();
            // The service instance is passed as the async state so that the callback can call
            // EndRetrieveMultiple on the same object.
            _organizationService.BeginRetrieveMultiple(fetchExpression, new AsyncCallback(getSurveyQuestionCompleted), _organizationService);

            ProgressBarVisibility = Visibility.Visible;

        }

        /// <summary>
        /// Runs on a background thread. It maps each returned record to a SurveyQuestionEntity,
        /// hands the list to the UI thread, and reports any exception in a message box there.
        /// </summary>
        void getSurveyQuestionCompleted(IAsyncResult result)
        {
            try
            {
                var srvMessage = string.Empty;

                DateTime localDateTime = DateTime.Now;

                int intOut = 0;

                var orgService = (IOrganizationService)result.AsyncState;

                var entityCollection = orgService.EndRetrieveMultiple(result);

                var _surveyQuestionRecords = new ObservableCollection<SurveyQuestionEntity>();

                if (entityCollection != null && entityCollection.Entities.Count > 0)
                {
                    foreach (var pobjEntity in entityCollection.Entities)
                    {
                        SurveyQuestionEntity sqeSurveyQuestion = new SurveyQuestionEntity();

                        sqeSurveyQuestion.Primary_Id = pobjEntity.Id;

                        sqeSurveyQuestion.Survey_Question = UtilityFunction.GetEntityReferenceValue(pobjEntity.GetAttributeValue<object>(SurveyQuestionHelper.fn_Question_Id), SurveyQuestionHelper.fn_Question_Id, pobjEntity);

                        // If the display order text does not parse as an integer, Display_Order is
                        // left as the new entity had it.
                        srvMessage = UtilityFunction.GetAttributeValue(pobjEntity.GetAttributeValue<object>(SurveyQuestionHelper.fn_Display_Order), SurveyQuestionHelper.fn_Display_Order, pobjEntity);
                        if (Int32.TryParse(srvMessage, out intOut))
                            sqeSurveyQuestion.Display_Order = intOut;

                        srvMessage = UtilityFunction.GetAttributeValue(pobjEntity.GetAttributeValue<object>(SurveyQuestionHelper.fn_CreatedOn), SurveyQuestionHelper.fn_CreatedOn, pobjEntity);
                        // If the created-on text does not parse, CreatedOn is left as it was, and
                        // localDateTime is simply reused as the out variable.
                        if (DateTime.TryParse(srvMessage, out localDateTime))
                            sqeSurveyQuestion.CreatedOn = localDateTime;

                        sqeSurveyQuestion.Image = Image;

                        _surveyQuestionRecords.Add(sqeSurveyQuestion);
                    }
                }

                // Queued to the UI thread because the new PagedCollectionView is bound to the
                // grid. An empty result still produces an empty view.
                Deployment.Current.Dispatcher.BeginInvoke(() => { AssignRecordToGridSource(_surveyQuestionRecords); });
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => { MessageBox.Show("Function Name: getSurveyQuestionCompleted\n" + ex.Message); });
            }

            // Reached after both success and failure, and RaisePropertyChanged marshals the change
            // to the UI thread.
            ProgressBarVisibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Runs on the UI thread. It makes the list the grid source, sorted ascending by
        /// Display_Order, enables the toolbar and installs the question filter.
        /// </summary>
        public void AssignRecordToGridSource(ObservableCollection<SurveyQuestionEntity> pSurveyQuestionRecords)
        {
            this.SurveyQuestionsRecords = new PagedCollectionView(pSurveyQuestionRecords);
            SurveyQuestionsRecords.SortDescriptions.Add(new System.ComponentModel.SortDescription("Display_Order", System.ComponentModel.ListSortDirection.Ascending));
            this.IsToolbarButtonEnabled = true;
            this.RaisePropertyChanged("RecordCountText");
            SurveyQuestionsRecords.Filter = null;
            SurveyQuestionsRecords.Filter = new Predicate<object>(FilterSurveyQuestionRecords);

            // The highest display order among the records; for example, orders 1, 3 and 2 give 3.
            // A null maximum becomes 0 below, so the counter always holds a number after a load.
            Display_Order_Counter = pSurveyQuestionRecords.Select(p => p.Display_Order).Max();

            if (!Display_Order_Counter.HasValue)
            {
                Display_Order_Counter = 0;
            }
            
        }
        #endregion


        #region Retrieve target entity MetaData
        /// <summary>
        /// Asks for entity-level metadata only, found by logical name since MetadataId is empty,
        /// and reads the published definition because RetrieveAsIfPublished is false. Failures
        /// while sending are shown in a message box, and in that case no question load follows.
        /// </summary>
        public void RetrieveEntityMetaData()
        {
            try
            {
                var request = new OrganizationRequest { RequestName = "RetrieveEntity" };
                request["LogicalName"] = "po_survey_question";
                request["MetadataId"] = Guid.Empty;
                request["EntityFilters"] = EntityFilters.Entity;
                request["RetrieveAsIfPublished"] = false;

                var organizationService = ServiceUtility.GetSoapService();
                organizationService.BeginExecute(request, new AsyncCallback(RetrieveEntityMetaDataCompleted), organizationService);
                ProgressBarVisibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => { MessageBox.Show("Function Name: RetrieveEntityMetaData\n" + ex.Message); });
            }
            
        }

        /// <summary>
        /// Runs off the UI thread. Whether or not the metadata step succeeds, it ends by queuing
        /// getSurveyQuestion, so the grid still loads when the icon or label lookup fails.
        /// </summary>
        private void RetrieveEntityMetaDataCompleted(IAsyncResult result)
        {
            try
            {
                var response = ((IOrganizationService)result.AsyncState).EndExecute(result);

                var entityMetaData = (EntityMetadata)response["EntityMetadata"];

                SurveyQuestionInformation.TypeName = entityMetaData.DisplayName.UserLocalizedLabel.Label;

                // A missing type code becomes 0, which also rules out the built-in icon path
                // below.
                SurveyQuestionInformation.TypeCode = entityMetaData.ObjectTypeCode.HasValue ? entityMetaData.ObjectTypeCode.Value : 0;

                if (!string.IsNullOrWhiteSpace(entityMetaData.IconSmallName))
                {
                    // For example, an IconSmallName of "po_icon" gives
                    // "/WebResources/po_icon.png".
                    imageURL = String.Format("/WebResources/{0}.png", entityMetaData.IconSmallName);
                }
                else
                {
                    // Only non-custom entities with a positive type code get a built-in icon path;
                    // a type code of 10, for example, gives "/_imgs/ico_16_10.gif".
                    if ((entityMetaData.IsCustomEntity != null) && (false == entityMetaData.IsCustomEntity)
                        && (0 < SurveyQuestionInformation.TypeCode))
                    {
                        imageURL = String.Format("/_imgs/ico_16_{0}.gif", SurveyQuestionInformation.TypeCode);
                    }
                }

                //A custom entity without a small icon has no image to load
                if (imageURL != null)
                {
                    // Both handlers are attached before UriSource is set, so the loading started
                    // by that assignment reports back to them.
                    ExtendedImage extendedImage = new ExtendedImage();
                    extendedImage.LoadingCompleted += new EventHandler(extendedImage_LoadingCompleted);
                    extendedImage.LoadingFailed += new EventHandler<UnhandledExceptionEventArgs>(extendedImage_LoadingFailed);
                    extendedImage.UriSource = new Uri(imageURL, UriKind.RelativeOrAbsolute);
                }

            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => { MessageBox.Show("Function Name: RetrieveEntityMetaDataCompleted\n" + ex.Message); });
            }

            // Queued on the UI thread and not tied to the icon load, so the question query can
            // finish before Image is set.
            Deployment.Current.Dispatcher.BeginInvoke(() => getSurveyQuestion());
            
            ProgressBarVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stores the loaded image on the UI thread; it only reaches records built by later loads.
        /// </summary>
        void extendedImage_LoadingCompleted(object sender, EventArgs e)
        {
            ExtendedImage extendedImage = (ExtendedImage)sender;

            Deployment.Current.Dispatcher.BeginInvoke(new Action(() => { Image = extendedImage; }));
        }

        /// <summary>
        /// On a failed load, a .gif path is rewritten to the .png path for the same type code, for
        /// example "/_imgs/ico_16_10.gif" becomes "/_imgs/ico_16_10.png". Any other path is
        /// assigned again unchanged.
        /// </summary>
        void extendedImage_LoadingFailed(object sender, UnhandledExceptionEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(new Action(
                () => 
                {
                    ExtendedImage extendedImage = (ExtendedImage)sender;

                    string strImageUri = extendedImage.UriSource.ToString();

                    if (strImageUri.EndsWith(".gif"))
                    {
                        strImageUri = String.Format("/_imgs/ico_16_{0}.png", SurveyQuestionInformation.TypeCode);
                    }

                    extendedImage.UriSource = new Uri(strImageUri, UriKind.RelativeOrAbsolute);

                }
                ));
        }

        #endregion

        #region Filter the records to display the records basing on the question
        /// <summary>
        /// Predicate used by the PagedCollectionView, called once for each record the view holds.
        /// </summary>
        private bool FilterSurveyQuestionRecords(object pobjCurrentRecord)
        {
            SurveyQuestionEntity sqeSurveyQuestion = pobjCurrentRecord as SurveyQuestionEntity;

            if (this.QuestionFilterGUID == Guid.Empty)
                return true;
            else if (sqeSurveyQuestion.Survey_Question.Id == this.QuestionFilterGUID)
                return true;

            return false;

        }
        #endregion

        #region Save

        /// <summary>
        /// A null argument saves the whole view through DatabaseOperations, and a record updates
        /// only that record's display order. The progress bar is hidden later by
        /// _databaseOperation_evtMessage.
        /// </summary>
        public void SaveSurveyQuestions(SurveyQuestionEntity psqePassedRecord)
        {
            this.ProgressBarVisibility = Visibility.Visible;

            if (psqePassedRecord == null)
            {
                _databaseOperation.SaveRecords(SurveyQuestionsRecords);

            }
            else
            {
                _databaseOperation.UpdateSurveyQuestion(psqePassedRecord.Primary_Id, psqePassedRecord.Display_Order);
            }
        }
        #endregion

        #region Delete

        /// <summary>
        /// Passes the whole view to DatabaseOperations, which decides which records to delete. The
        /// status event that follows clears and reloads the grid.
        /// </summary>
        public void DeleteSurveyQuestions()
        {
            this.ProgressBarVisibility = Visibility.Visible;
            _databaseOperation.DeleteRecords(SurveyQuestionsRecords);
        }

        #endregion

        #region Process Result from database operation CUD

        /// <summary>
        /// Any status other than Update_Successfully clears the grid and queries the questions
        /// again, leaving the progress bar to that query's callback. A successful single-record
        /// update keeps the current view and only hides the progress bar.
        /// </summary>
        private void _databaseOperation_evtMessage(OperationStatusMessage posStatus)
        {
            if (posStatus != OperationStatusMessage.Update_Successfully)
            {
                this.ClearStoreViewModels();
                this.IsToolbarButtonEnabled = true;
                getSurveyQuestion();
            }
            else
            {
                this.ProgressBarVisibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}

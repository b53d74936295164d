/*
 * Writes survey-question records to the CRM organization service through the asynchronous SOAP
 * calls, one record at a time. SaveRecords and DeleteRecords each reset a shared index and walk
 * the given PagedCollectionView. Every completion callback posts the next step back to the UI
 * dispatcher, so at most one request per chain is outstanding. When the index reaches the view's
 * count, evtMessage reports the result to subscribers. The two chains share the index, view and
 * current-record fields, so starting one while the other is running resets the walk.
 * UpdateSurveyQuestion sends a single display-order update outside that chain.
 */
using System;
using TelriNia.Xrm.OrganizationService;
using System.Threading;
using TelriNia.Xrm.PowerPack.Create_Survey_Question.UserControls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Browser;
using System.Linq;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Utilities
{
    public class DatabaseOperations
    {
        #region "Method,Variables and Properties Section"

        #region "Event section"

        /// <summary>
        /// Signature of the status callback; subscribers receive one OperationStatusMessage per
        /// completed chain or update.
        /// </summary>
        public delegate void OperationStatus(OperationStatusMessage posStatus);

        public event OperationStatus evtMessage;

        #endregion

        #region "Variables"

        /// <summary>
        /// The view being walked; items are read through the view, so they follow its current
        /// filter and sort.
        /// </summary>
        PagedCollectionView pcvRecords { get; set; }
        private OperationStatusMessage _operationStatusMessage = OperationStatusMessage.No_Operation;

        /// <summary>
        /// Record handled by the current step, set by the Check methods before each Save or Delete
        /// step.
        /// </summary>
        SurveyQuestionEntity currentRecord = null;

        /// <summary>
        /// Position of the next item to process; it is advanced before the request is sent.
        /// </summary>
        int _intIndexCounter = 0;
        /// <summary>
        /// Reference to the parent satisfaction survey, built once; it is attached to every created
        /// question.
        /// </summary>
        EntityReference enrSurveyId;
        #endregion "Variables"

        #region "Constructor"

        /// <summary>
        /// constructor
        /// </summary>
        public DatabaseOperations()
        {
            // Guid parsing accepts the braced form that getId returns, so no stripping is needed
            // here. An empty or unsaved form id makes the Guid constructor throw.
            string strSurveyeId = HtmlPage.Window.Eval("window.parent.Xrm.Page.data.entity.getId()").ToString();

            this.enrSurveyId = new EntityReference();
            this.enrSurveyId.LogicalName = "po_satisfactionsurvey";
            this.enrSurveyId.Id = new Guid(strSurveyeId);
        }

        #endregion "Constructor"

        #region "Save Mathod"

        /// <summary>
        /// Methos for save survey question
        /// </summary>
        /// <param name="ppcvRecords"></param>
        public void SaveRecords(PagedCollectionView ppcvRecords)
        {
            _intIndexCounter = 0;
            pcvRecords = ppcvRecords;
            CheckAndSaveRecord();
        }

        /// <summary>
        /// check for record and save
        /// </summary>
        private void CheckAndSaveRecord()
        {
            // Either starts the next record or, once every item in the view has been visited,
            // reports Save_Successfully; an empty view reports success at once.
            if (_intIndexCounter < pcvRecords.Count)
            {
                currentRecord = pcvRecords[_intIndexCounter] as SurveyQuestionEntity;
                _intIndexCounter = _intIndexCounter + 1;
                SaveSurveyQuestion();
            }
            else
                RaiseMessageEvent(OperationStatusMessage.Save_Successfully);
        }

        private void SaveSurveyQuestion()
        {
            try
            {
                // Rows that already have a primary id exist on the server and are skipped, so only
                // new rows are created. The skip calls the next step synchronously, in the same
                // call.
                if (currentRecord.Primary_Id != Guid.Empty)
                {
                    CheckAndSaveRecord();
                    return;
                }
                OrganizationService.Entity updateSurveyQuestionEntity = new OrganizationService.Entity();
                EntityReference entRefQuestion = new EntityReference();

                #region "Setting Lookup Values"
                entRefQuestion.LogicalName = "po_survey_question";
                // The lookup points at the question record chosen in the grid; its name is also
                // copied into the record's name field.
                entRefQuestion.Id = currentRecord.Survey_Question.Id;
                #endregion "Setting Lookup Values"

                #region "Setting Entity Values"
                updateSurveyQuestionEntity.LogicalName = SurveyQuestionHelper.EntityName;
                updateSurveyQuestionEntity[SurveyQuestionHelper.fn_Question_Id] = entRefQuestion;
                updateSurveyQuestionEntity[SurveyQuestionHelper.fn_Name] = currentRecord.Survey_Question.Name;
                updateSurveyQuestionEntity[SurveyQuestionHelper.fn_Display_Order] = currentRecord.Display_Order;
                updateSurveyQuestionEntity[SurveyQuestionHelper.fn_Satisfaction_Survey_Id] = enrSurveyId;
                #endregion "Setting Entity Values"

                IOrganizationService svc = ServiceUtility.GetSoapService();
                // The service instance travels as the async state so the callback can call
                // EndCreate on the same proxy.
                svc.BeginCreate(updateSurveyQuestionEntity, new AsyncCallback(CreateSurveyQuestionCompleted), svc);
            }
            catch (Exception Ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
              new ThreadStart(() => MessageBox.Show("Function Name: SaveSurveyQuestion" + "\n" + Ex.Message))
             );
            }
        }


        /// <summary>
        /// CallBack Method of SaveSurveyQuestion
        /// </summary>
        /// <param name="result"></param>
        private void CreateSurveyQuestionCompleted(IAsyncResult result)
        {
            try
            {
                if (result.IsCompleted)
                {
                    IOrganizationService svc = (IOrganizationService)result.AsyncState;
                    svc.EndCreate(result);
                    Deployment.Current.Dispatcher.BeginInvoke(new ThreadStart(() => _operationStatusMessage = OperationStatusMessage.Update_Successfully));
                    // Continuing through the dispatcher puts the next step back on the UI thread.
                    // This is how the chain waits for each create before sending the next.
                    Deployment.Current.Dispatcher.BeginInvoke(new ThreadStart(() => CheckAndSaveRecord()));
                }
            }
            catch (Exception Ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                    new ThreadStart(() => MessageBox.Show("Function Name: CreateSurveyQuestionCompleted" + "\n" + Ex.Message))
                   );
                //go on with the remaining records
                Deployment.Current.Dispatcher.BeginInvoke(new ThreadStart(() => CheckAndSaveRecord()));
            }
        }

        /// <summary>
        /// Method will update display order 
        /// </summary>
        /// <param name="pintNewDisplayOrder"></param>
        public void UpdateSurveyQuestion(Guid pRecordId, int? pintNewDisplayOrder)
        {
            try
            {
                OrganizationService.Entity updateSurveyQuestionEntity = new OrganizationService.Entity();

                #region "Setting Entity Values"
                updateSurveyQuestionEntity.LogicalName = SurveyQuestionHelper.EntityName;
                updateSurveyQuestionEntity.Id = pRecordId;
                // Only the display order is sent; a null order is sent as a null attribute value.
                updateSurveyQuestionEntity[SurveyQuestionHelper.fn_Display_Order] = pintNewDisplayOrder;
                #endregion "Setting Entity Values"

                IOrganizationService svc = ServiceUtility.GetSoapService();
                svc.BeginUpdate(updateSurveyQuestionEntity, new AsyncCallback(UpdateSurveyQuestionCompleted), svc);
            }
            catch (Exception Ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
              new ThreadStart(() => MessageBox.Show("Function Name: UpdateSurveyQuestion" + "\n" + Ex.Message))
             );
            }
        }


        private void UpdateSurveyQuestionCompleted(IAsyncResult result)
        {
            try
            {
                if (result.IsCompleted)
                {
                    IOrganizationService svc = (IOrganizationService)result.AsyncState;
                    svc.EndUpdate(result);
                    // Raised on the UI thread so subscribers can touch bound UI state.
                    Deployment.Current.Dispatcher.BeginInvoke(new ThreadStart(() => RaiseMessageEvent(OperationStatusMessage.Update_Successfully)));
                }
            }
            catch (Exception Ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                    new ThreadStart(() => MessageBox.Show("Function Name: UpdateSurveyQuestionCompleted" + "\n" + Ex.Message))
                   );
            }
        }

        private void RaiseMessageEvent(OperationStatusMessage posmMessage)
        {
            // With no subscriber the status is dropped.
            if (evtMessage != null)
            {
                evtMessage(posmMessage);
            }
        }

        #endregion "Save Mathod"

        #region "Delete Method"

        /// <summary>
        /// Methos for database operation
        /// </summary>
        public void DeleteRecords(PagedCollectionView ppcvRecords)
        {
            _intIndexCounter = 0;
            pcvRecords = ppcvRecords;
            CheckAndDeleteRecord();
        }

        /// <summary>
        /// Method for check and delete record
        /// </summary>
        private void CheckAndDeleteRecord()
        {

            // After the last item, Delete_Successfully is raised even if nothing was deleted.
            if (_intIndexCounter < pcvRecords.Count)
            {
                currentRecord = pcvRecords[_intIndexCounter] as SurveyQuestionEntity;
                _intIndexCounter = _intIndexCounter + 1;
                DeleteSurveyQuestion();
            }
            else
            {
                RaiseMessageEvent(OperationStatusMessage.Delete_Successfully);
            }
        }

        /// <summary>
        /// Method will delete selected survey questions
        /// </summary>
        private void DeleteSurveyQuestion()
        {
            try
            {
                // Rows never saved to the server and rows whose checkbox is clear are skipped;
                // only selected, saved rows are deleted.
                if (currentRecord.Primary_Id == Guid.Empty || !currentRecord.IsRecordSelected)
                {
                    CheckAndDeleteRecord();
                    return;
                }
                IOrganizationService svc = ServiceUtility.GetSoapService();
                svc.BeginDelete(SurveyQuestionHelper.EntityName, currentRecord.Primary_Id, new AsyncCallback(DeleteSurveyQuestionCompleted), svc);
            }
            catch (Exception Ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
            new ThreadStart(() => MessageBox.Show("Function Name: DeleteSurveyQuestion" + "\n" + Ex.Message))
           );
            }
        }

        /// <summary>
        /// CallBack Method for DeleteSurveyQuestion
        /// </summary>
        /// <param name="result"></param>
        private void DeleteSurveyQuestionCompleted(IAsyncResult result)
        {
            try
            {
                if (result.IsCompleted)
                {
                    IOrganizationService svc = (IOrganizationService)result.AsyncState;
                    svc.EndDelete(result);
                    // Same dispatcher hand-off as the save chain: the next delete starts only
                    // after this one returns.
                    Deployment.Current.Dispatcher.BeginInvoke(new ThreadStart(() => CheckAndDeleteRecord()));
                }
            }
            catch (Exception Ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                    new ThreadStart(() => MessageBox.Show("Function Name: DeleteSurveyQuestionCompleted" + "\n" + Ex.Message))
                   );
            }
        }

        #endregion "Delete Method"
        #endregion "Method,Variables and Properties Section"
    }
}

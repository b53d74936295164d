/*
 * Code-behind for a Silverlight grid hosted in a Dynamics CRM form that lists the survey questions
 * linked to the current satisfaction survey. The page creates one MainViewModel, binds the grid to
 * it and registers itself with the browser as "MainPage", so the host page's JavaScript can call
 * AddQuestionValues and Save_Questions. Button and grid events pass their work to the view model.
 * Each handler catches its own exception and shows a message box on the UI dispatcher, naming the
 * failing function.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Browser;
using TelriNia.Xrm.PowerPack.Create_Survey_Question.ViewModels;
using TelriNia.Xrm.PowerPack.Create_Survey_Question.Utilities;
using TelriNia.Xrm.OrganizationService;
using System.Text.RegularExpressions;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question
{
    public partial class MainPage : UserControl
    {
        #region "Variable"
        /// <summary>
        /// The only view model the page uses; it is also the DataContext, so bindings and handlers
        /// share the same records collection and counters.
        /// </summary>
        MainViewModel _mainViewModel;
        /// <summary>
        /// Display order of the row as it was when editing began, set in
        /// dgrdSurveyQuestions_BeginningEdit. CellEditEnded compares it with the edited value to
        /// decide whether to save.
        /// </summary>
        int? _intPreviouseDisplayOrder = null;
        #endregion

        #region "Constructor"

        public MainPage()
        {
            InitializeComponent();
            _mainViewModel = new MainViewModel();
            this.DataContext = _mainViewModel;
            // Registration is what lets the host page's script reach the [ScriptableMember]
            // methods; without it the lookup callback and the form's save call would have no
            // target.
            HtmlPage.RegisterScriptableObject("MainPage", this);
        }

        #endregion

        #region "Control Events"

        /// <summary>
        /// Refresh button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Clears the view model's stored state before the query runs again, so the reload does
            // not mix old and new rows.
            _mainViewModel.ClearStoreViewModels();
            _mainViewModel.IsToolbarButtonEnabled = true;
            _mainViewModel.getSurveyQuestion();
        }

        /// <summary>
        /// Method to retrieve the current survey id and load the entity metadata
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string strGUID = string.Empty;
                // Reads the record id from the parent CRM form. It returns empty for a form that
                // has not been saved yet, and then nothing is loaded.
                strGUID = (string)HtmlPage.Window.Eval("window.parent.Xrm.Page.data.entity.getId()");
                if (!string.IsNullOrEmpty(strGUID))
                {
                    // Braces are stripped before the id is handed to the view model, e.g. "{ABC…}"
                    // becomes "ABC…".
                    _mainViewModel.Satisfaction_Survey_Id = strGUID.Replace("{", "").Replace("}", "");
                    _mainViewModel.RetrieveEntityMetaData();
                }
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                    new ThreadStart(() => MessageBox.Show("Function Name: UserControl_Loaded" + "\n" + ex.Message)));
            }
        }

        private void _chkDataGridHeader_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (SurveyQuestionEntity surveyQuestionEntity in _mainViewModel.SurveyQuestionsRecords)
                    surveyQuestionEntity.IsRecordSelected = true;
                // Refresh makes the grid re-read every row so the new checkbox state appears.
                _mainViewModel.SurveyQuestionsRecords.Refresh();
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                  new ThreadStart(() => MessageBox.Show("Function Name: _chkDataGridHeader_Checked" + "\n" + ex.Message)));
            }
        }

        private void _chkDataGridHeader_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (SurveyQuestionEntity surveyQuestionEntity in _mainViewModel.SurveyQuestionsRecords)
                    surveyQuestionEntity.IsRecordSelected = false;
                _mainViewModel.SurveyQuestionsRecords.Refresh();
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                  new ThreadStart(() => MessageBox.Show("Function Name: _chkDataGridHeader_Unchecked" + "\n" + ex.Message)));
            }
        }

        private void btnAddQuestion_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Builds a multi-select CRM lookup URL filtered to the survey-question entity type
                // code. The page-side OpenLookup function is expected to show it and report each
                // chosen record back through AddQuestionValues.
                string pstrURL = @"/_controls/lookup/lookupinfo.aspx?DisableQuickFind=0&DisableViewPicker=0&LookupStyle=multi&class=null&objecttypes=" + _mainViewModel.SurveyQuestionInformation.TypeCode + @"&browse=0&ShowNewButton=1&ShowPropButton=1&DefaultType=0";

                object[] pobjParam ={ pstrURL };
                HtmlPage.Window.Invoke("OpenLookup", pobjParam);
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                  new ThreadStart(() => MessageBox.Show("Function Name: btnAddQuestion_Click" + "\n" + ex.Message)));
            }
        }

        private void btnDeleteRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Are you sure you want to delete selected question(s) ?", "Confirmation", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    _mainViewModel.DeleteSurveyQuestions();
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                  new ThreadStart(() => MessageBox.Show("Function Name: btnDeleteRow_Click" + "\n" + ex.Message)));
            }
        }

        private void btnCreateNewQuestion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string pstrURL = "/main.aspx?etc=" + _mainViewModel.SurveyQuestionInformation.TypeCode + "&extraqs=%3fetc%3d" + _mainViewModel.SurveyQuestionInformation.TypeCode + "&pagetype=entityrecord";

                // OpenForm is a function on the host page. It gets the new-record URL and the type
                // code.
                HtmlPage.Window.Invoke("OpenForm", pstrURL, _mainViewModel.SurveyQuestionInformation.TypeCode);
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                  new ThreadStart(() => MessageBox.Show("Function Name: btnCreateNewQuestion_Click" + "\n" + ex.Message)));
            }
        }

        [ScriptableMember]
        public void AddQuestionValues(string pstrQuestionGUID, string pstrQuestion)
        {
            try
            {
                // Filters the view to the chosen question so the Count check below can tell
                // whether it is already in the grid. Choosing the same question twice adds no
                // duplicate row.
                _mainViewModel.QuestionFilterGUID = new Guid(pstrQuestionGUID);
                _mainViewModel.SurveyQuestionsRecords.Refresh();
                if(_mainViewModel.SurveyQuestionsRecords.Count == 0)
                {
                SurveyQuestionEntity surveyQuestioEntity = (SurveyQuestionEntity)_mainViewModel.SurveyQuestionsRecords.AddNew();

                EntityReference enrSurveyEntity = new EntityReference();
                enrSurveyEntity.Id = new Guid(pstrQuestionGUID);
                enrSurveyEntity.Name = pstrQuestion;
                surveyQuestioEntity.Survey_Question = enrSurveyEntity;
                // Pre-increments the shared counter, so a counter of 4 gives the new row order 5
                // and leaves the counter at 5. A null counter stays null under ++, and the row
                // then gets no order.
                surveyQuestioEntity.Display_Order = ++_mainViewModel.Display_Order_Counter;

                _mainViewModel.SurveyQuestionsRecords.CommitNew();
            }
                // The filter is cleared and the view refreshed in every case, so the grid shows
                // all rows again whether or not a row was added.
                _mainViewModel.QuestionFilterGUID = Guid.Empty;
                _mainViewModel.SurveyQuestionsRecords.Refresh();
                _mainViewModel.RaisePropertyChanged("RecordCountText");
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                  new ThreadStart(() => MessageBox.Show("Function Name: AddQuestionValues" + "\n" + ex.Message)));
            }
        }

        /// <summary>
        /// The save runs only after a committed edit of an existing row.
        /// </summary>
        private void dgrdSurveyQuestions_CellEditEnded(object sender, DataGridCellEditEndedEventArgs e)
        {
            try
            {
                //This case only arise when one cell value edited
                if (_mainViewModel.SurveyQuestionsRecords.IsEditingItem)
                {
                    // The edited row is taken from the event's row DataContext, not from the
                    // grid's SelectedItem.
                    SurveyQuestionEntity currentItem = (e.Row as FrameworkElement).DataContext as SurveyQuestionEntity;

                    //if new display order is greater then display order counter then assing this value to display order counter
                    if (currentItem.Display_Order > _mainViewModel.Display_Order_Counter && currentItem.Display_Order != null && _mainViewModel.Display_Order_Counter != null)
                    {
                        // Keeps the counter at or above the largest edited order: with counter 5,
                        // entering 9 sets it to 9, so the next added question gets 10.
                        _mainViewModel.Display_Order_Counter = currentItem.Display_Order;
                    }
                    // The edit is committed before the save so the view model sees the new value
                    // and IsEditingItem is cleared.
                    _mainViewModel.SurveyQuestionsRecords.CommitEdit();

                    //if new display order entered then check with previoues display order, if both are different then save updated survey question
                    if (_intPreviouseDisplayOrder != currentItem.Display_Order)
                        _mainViewModel.SaveSurveyQuestions(currentItem);
                    // Keeps the edited row visible after commit and save, using the first column
                    // as the horizontal anchor.
                    dgrdSurveyQuestions.ScrollIntoView(dgrdSurveyQuestions.SelectedItem, dgrdSurveyQuestions.Columns[0]);
                }
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                 new ThreadStart(() => MessageBox.Show("Function Name: dgrdSurveyQuestions_CellEditEnded" + "\n" + ex.Message)));
            }
        }

        /// <summary>
        /// This method will be called from JavaScript for saveing survey questions
        /// </summary>
        [ScriptableMember]
        public void Save_Questions()
        {
            // Passing null, rather than a single row, asks the view model for its general save
            // path.
            _mainViewModel.SaveSurveyQuestions(null);
        }

        /// <summary>
        /// allow user to enter only number in textblock
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab || e.Key == Key.Back)
                {
                    return;
                }
                //allow user to enter numeric value only, from the number pad or the top row (D0 to D9).
                var text = (sender as TextBox).Text + Regex.Replace(e.Key.ToString(), @"^(NumPad|D)(?=\d$)", "");

                Regex r = new Regex(@"^[\d]*$", RegexOptions.IgnoreCase);

                // Marking the event handled blocks the key. The check treats the key as appended
                // at the end of the text, whatever the caret position.
                e.Handled = !r.IsMatch(text);
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                 new ThreadStart(() => MessageBox.Show("Function Name: TextBox_KeyDown" + "\n" + ex.Message)));
            }
        }
        private void dgrdSurveyQuestions_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Stores the order before the user changes it; CellEditEnded compares against this
            // value.
            _intPreviouseDisplayOrder = ((e.Row as FrameworkElement).DataContext as SurveyQuestionEntity).Display_Order;
        }

        #endregion
    }
}

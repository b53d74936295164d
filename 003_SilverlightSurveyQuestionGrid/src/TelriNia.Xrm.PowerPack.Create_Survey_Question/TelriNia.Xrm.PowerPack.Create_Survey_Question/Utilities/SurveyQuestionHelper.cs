/*
 * Static logical names of the survey question entity and its attributes. MainViewModel reads these
 * to build its FetchXml query and to read attribute values from each returned record, so changing
 * a name here changes both the query and the parsing.
 */
namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Utilities
{
    public  class SurveyQuestionHelper
    {
        public static string EntityName
        {
            get { return "po_surveyquestion"; }
        }

        public static string Primary_Id
        {
            get { return "po_surveyquestionid"; }
        }

        public static string fn_Name
        {
            get { return "po_name"; }
        }

        public static string fn_Display_Order
        {
            get { return "po_displayorder"; }
        }

        public static string fn_Question_Id
        {
            get { return "po_questionid"; }
        }

        public static string fn_CreatedOn
        {
            get { return "createdon"; }
        }

        public static string fn_Satisfaction_Survey_Id
        {
            get { return "po_satisfactionsurveyid"; }
        }
        

       
    }
}

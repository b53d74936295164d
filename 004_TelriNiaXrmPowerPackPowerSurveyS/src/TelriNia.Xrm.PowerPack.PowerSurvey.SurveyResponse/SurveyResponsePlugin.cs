/*
 * Fills typed copies of a satisfaction answer's free-text value when the request's Target entity
 * is a satisfaction answer. The text is parsed as a decimal first and as a date second, and the
 * result is written back onto the Target entity itself, not saved through the organization
 * service.
 */
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace TelriNia.Xrm.PowerPack.PowerSurvey.SurveyResponse
{
    public class SurveyResponsePlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IOrganizationService service = factory.CreateOrganizationService(context.UserId);
            ITracingService trace = (ITracingService)serviceProvider.GetService(typeof(ITracingService));

            // Target can be an entity reference instead of an entity, so the type test guards the
            // cast.
            if (context.InputParameters.Contains("Target") && context.InputParameters["Target"] is Entity)
            {
                Entity ans = (Entity)context.InputParameters["Target"];
                if (ans.LogicalName == "po_satisfactionanswer")
                {

                    string strInitialValue = "";
                    // The attribute can be present with a null value, which is treated like an
                    // empty answer.
                    if (ans.Contains("po_answer") && ans.Attributes["po_answer"] != null)
                    {
                        strInitialValue = ans.Attributes["po_answer"].ToString();
                    }
                    if (!String.IsNullOrEmpty(strInitialValue))
                    {
                        decimal? number = IsNumber(strInitialValue);
                        DateTime? date = IsDate(strInitialValue, service, context.UserId);
                        // The number wins when the text parses as both. An out-of-range number
                        // such as -5 sets neither field, because the date branch is only an else.
                        if (number != null)
                        {
                            if (number >= 0 && number <= 1000000000)
                            {
                                ans["po_answerdecimal"] = number;
                            }
                        }
                        else if (date != null)
                        {
                            ans["po_answerdate"] = date;
                        }
                    }
                }
            }
        }

        public DateTime? IsDate(string testDate, IOrganizationService service, Guid Userid)
        {
            DateTime validDateTest;
            // Parsing follows the current culture's date formats.
            if (DateTime.TryParse(testDate, out validDateTest))
                return validDateTest;
            else
                return null;
        }

        public decimal? IsNumber(string strIntegerValue)
        {
            decimal number;
            // Decimal separators follow the current culture, so "1.5" may fail where "1,5"
            // succeeds.
            if (decimal.TryParse(strIntegerValue, out number))
                return number;
            else
                return null;
        }
    }
}

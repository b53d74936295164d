/*
 * Sends a survey-completion email after a record is updated. The plugin reads the post-update
 * image, loads the regarding contact, builds an HTML body of survey questions and responses, and
 * then creates and sends an email to that contact. Execute checks the stage and message, reads
 * lookups from the image and calls GetContactEmail. GetContactEmail runs the survey, response and
 * question queries, all keyed by the updated record's id. SendEmail then creates and sends the
 * email activity. A thread-static logger is assigned at the start of each Execute and read by the
 * helper methods, so the helpers rely on running inside an Execute call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Crm.Sdk.Messages;

using TelriNia.Xrm.Common;

namespace TelriNia.Xrm.PowerPack.CompleteSurvey
{
    /// <summary>
    /// SendCompletedEmail
    /// Version 1.0
    /// </summary>
    public class SendCompletedEmail : IPlugin
    {
        /// <summary>
        /// Thread-static so executions on different threads each hold their own logger. Execute
        /// assigns it before any helper reads it; on a thread where Execute has not run, the field
        /// keeps its default null.
        /// </summary>
        [ThreadStatic]
        private static PluginLogger _logger;

        #region IPlugin Members

        /// <summary>
        /// Entry point called by the platform for each registered event. Errors from either try
        /// block are rethrown, so a failing retrieve, query or send surfaces to the platform
        /// instead of being swallowed.
        /// </summary>
        public void Execute(IServiceProvider serviceProvider)
        {
            // These are declared outside the first try so the second try block can use the
            // services obtained here.
            IPluginExecutionContext context;
            IOrganizationServiceFactory serviceFactory;
            IOrganizationService service;
            ITracingService tracer;
            try
            {
                // Obtain the execution context service from the service provider.
                context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
                // Obtain the organization service factory service from the service provider
                serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
                // Use the factory to generate the organization service.
                service = serviceFactory.CreateOrganizationService(context.UserId);
                // Obtain the tracing service from the service provider
                tracer = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            }
            // Catch Exceptions
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> e)
            { throw e; }
            catch (SoapException e)
            { throw e; }
            catch (Exception e)
            { throw e; }

            try
            {
                // Names the entities and attributes that PluginLogger uses, both for its level
                // configuration and for the log entries it writes.
                PluginLoggerConfig loggerConfig = new PluginLoggerConfig()
                {
                    ConfigEntityName = "new_loggerconfig",
                    ConfigPrimaryAttributeName = "new_name",
                    ConfigValueAttributeName = "new_loglevel",
                    LogEntityName = "new_logentry",
                    LogPrimaryAttributeName = "new_name",
                    LogLevelAttributeName = "new_loglevel",
                    LogMessageAttributeName = "new_message"
                };
                // Rebuilt on every execution, which replaces any logger a previous execution left
                // on this thread.
                _logger = PluginLogger.CreateInstance(loggerConfig, service, tracer);

                if (_logger.IsInfoEnabled)
                    _logger.Info("Executing...");

                // Only handle post-operation updates that are not state changes
                if (context.Stage == 40 && context.MessageName.ToLower() == "update" && !context.InputParameters.Contains("EntityMoniker"))
                {
                    // Needs a post image registered under the alias PostImage. Because it reflects
                    // the record after the update, fields that the update did not send can still
                    // be read, as long as the image includes them.
                    Entity PostEntityImage = context.PostEntityImages["PostImage"];

                    if (PostEntityImage != null)
                    {
                        // A missing owner ends the execution quietly, and no email is built or
                        // sent.
                        EntityReference owner = PostEntityImage.Contains("ownerid") ? (EntityReference)PostEntityImage.Attributes["ownerid"] : null;
                        if (owner == null)
                            return;

                        // pwr_cc only appears in the body's CC row and is never added as a
                        // recipient. The description becomes both the email subject and the name
                        // argument.
                        string cc = PostEntityImage.Contains("pwr_cc") ? PostEntityImage.Attributes["pwr_cc"].ToString() : "";
                        string name = PostEntityImage.Contains("description") ? PostEntityImage.Attributes["description"].ToString() : "";
                        // The regarding lookup may point at any entity type. Only a contact
                        // reference leads to an email; any other type leaves contact null, and
                        // nothing further happens.
                        EntityReference contactId = PostEntityImage.Contains("regardingobjectid") ? (EntityReference)PostEntityImage.Attributes["regardingobjectid"] : null;

                        if (_logger.IsInfoEnabled)
                            _logger.Info("Calling GetContactReference");
                        // Retrieves every column of the contact, because emailaddress1 is read
                        // from it below.
                        Entity contact = (contactId != null && contactId.LogicalName == "contact") ? GetContactReference(contactId.Id, service) : null;
                        if (_logger.IsInfoEnabled)
                            _logger.Info("Finished Calling GetContactReference");
                        if (contact != null)
                        {
                            // The regarding contact reference is passed as GetContactEmail's owner
                            // argument. As a result, the body's link and email rows describe that
                            // contact, not the record's owner.
                            string emailBody = GetContactEmail(PostEntityImage, contact, contactId, cc, name, service);

                            string toEmail = contact.Contains("emailaddress1") ? contact.Attributes["emailaddress1"].ToString() : "";
                            // SendEmail always builds the sender as a systemuser. When the owner
                            // is another type, such as a team, the user running the plugin is used
                            // as the sender instead.
                            Guid ownerUserId = owner.LogicalName == "systemuser" ? owner.Id : context.UserId;

                            // An empty contact address skips sending, and the body built above is
                            // discarded.
                            if (!string.IsNullOrEmpty(toEmail))
                                SendEmail(service, toEmail, contactId, emailBody, name, ownerUserId);

                        }//if (contact != null)
                    } //if (PostEntityImage != null)
                } //if(context.Stage == 40 
            }
            // Catch Exceptions
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> e)
            { throw e; }
            catch (SoapException e)
            { throw e; }
            catch (Exception e)
            { throw e; }
        }//Execute

        #endregion

        /// <summary>
        /// This function is used to send an email.
        /// </summary>
        /// <param name="service"></param>
        /// <param name="toContactEmail"></param>
        /// <param name="contactId"></param>
        /// <param name="emailBody"></param>
        /// <param name="name"></param>  
        /// <param name="ownerUserId"></param>  
        private void SendEmail(IOrganizationService service, string toContactEmail, EntityReference contactId, string emailBody, string name, Guid ownerUserId)
        {
            try
            {
                if (_logger.IsInfoEnabled)
                    _logger.Info("Calling SendEmail");

                // The email is built with party lists. The from list holds one activity party
                // pointing at the chosen system user, and the to list holds one party per address.
                Entity email = new Entity("email");
                EntityReference fromEntity = new EntityReference("systemuser", ownerUserId);

                Entity from = new Entity("activityparty");
                from["partyid"] = fromEntity;

                EntityCollection fromColl = new EntityCollection();
                fromColl.Entities.Add(from);

                email.Attributes["from"] = fromColl;

                List<string> toContactEmails = new List<string>();

                if (toContactEmail.Contains(";"))
                {
                    string[] ls1 = toContactEmail.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        
                    foreach(string l1 in ls1)
                    {
                        if (l1.Contains(","))
                        {
                            string[] ls2 = l1.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string l2 in ls2)
                            {
                                toContactEmails.Add(l2);
                            }
                        }
                        else
                            toContactEmails.Add(l1);
                    }
                    
                }
                else if(toContactEmail.Contains(","))
                {
                    // With only commas present, each non-empty piece becomes one address.
                    string[] ls1 = toContactEmail.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string l1 in ls1)
                    {
                        toContactEmails.Add(l1);
                    }
                }

                //If there's only one email and no delimiter, use it as it is.
                if ((toContactEmail.Contains(";") == false) && (toContactEmail.Contains(",") == false))
                    toContactEmails.Add(toContactEmail);

                EntityCollection toColl = new EntityCollection();

                foreach (string lstr in toContactEmails)
                {
                    Entity to = new Entity("activityparty");
                    // Only addressused is set, without a partyid, so each recipient is given by
                    // its address alone.
                    to.Attributes["addressused"] = lstr;
                    toColl.Entities.Add(to);
                }
                //-------------------------------
                email.Attributes["to"] = toColl;


                // The regarding lookup ties the new email to the contact it is addressed to.
                email.Attributes["subject"] = name;
                email.Attributes["regardingobjectid"] = contactId;

                // An empty body leaves description unset instead of writing an empty string.
                if (!string.IsNullOrEmpty(emailBody))
                {
                    email.Attributes["description"] = emailBody;
                }

                // True marks the email as outgoing.
                email.Attributes["directioncode"] = true;

                if (_logger.IsInfoEnabled)
                    _logger.Info("Email attributes defined");

                //Create the task that is an e-mail
                Guid mailId = service.Create(email);

                if (_logger.IsInfoEnabled)
                    _logger.Info("Created Email: " + mailId.ToString());

                // Creating the record only stores the email as a draft activity. This request,
                // with IssueSend set to true, asks the platform to actually send it.
                SendEmailRequest sendEmailReq = new SendEmailRequest
                {
                    EmailId = mailId,
                    TrackingToken = "",
                    IssueSend = true
                };

                service.Execute(sendEmailReq);
            }
            catch (SoapException e)
            { throw e; }
            catch (Exception e)
            {
                throw e;
            }
        }// CreateEmail

        /// <summary>
        /// Writes a bare log entry holding only the message as its name. It goes directly through
        /// the service rather than the logger, so the configured log level does not apply.
        /// </summary>
        private void LogMessage(string message, IOrganizationService service)
        {
            Entity lognew = new Entity("new_logentry");
            lognew["new_name"] = message;
            service.Create(lognew);
        }

        /// <summary>
        /// This function is used to build the email body with the survey questions and responses.
        /// </summary>
        /// <param name="PostEntityImage"></param>
        /// <param name="contact"></param>
        /// <param name="owner"></param>
        /// <param name="cc"></param>
        /// <param name="name"></param>
        /// <param name="service"></param>
        private string GetContactEmail(Entity PostEntityImage, Entity contact, EntityReference owner, string cc, string name, IOrganizationService service)
        {
            // A null contact yields an empty body, which SendEmail then leaves unset.
            if (contact == null)
                return "";

            string ownerEmail = "";
            // Only systemuser and contact references are looked up, and each type keeps its
            // address in a different attribute: internalemailaddress for users, emailaddress1 for
            // contacts. Any other type, or null, leaves out the owner email row.
            if (owner != null && (owner.LogicalName == "systemuser" || owner.LogicalName == "contact"))
            {
                //the entity reference is a system user or contact
                var ownerEntity = service.Retrieve(owner.LogicalName, owner.Id, new ColumnSet(true));


                if (ownerEntity != null)
                {
                    if (ownerEntity.LogicalName == "systemuser")
                        ownerEmail = ownerEntity.Contains("internalemailaddress") ? ownerEntity.Attributes["internalemailaddress"].ToString() : "";
                    else if (ownerEntity.LogicalName == "contact")
                        ownerEmail = ownerEntity.Contains("emailaddress1") ? ownerEntity.Attributes["emailaddress1"].ToString() : "";
                }
            }

            // The body is HTML: a summary table first, then a question and response table whose
            // rows are appended further down.
            StringBuilder sb = new StringBuilder();

            // Each inserted value is HTML-encoded, so markup in record data is shown as text
            // instead of changing the table structure.
            sb.Append("<table border=\"1\"><tr> <th> <B>SurveyGizmo Data Synchronized</B></th> </tr>");
            sb.AppendLine("<tr> <th> <B>Synched Transcript Name</B></th> <th>" + WebUtility.HtmlEncode((PostEntityImage.Contains("new_name")) ? PostEntityImage.Attributes["new_name"].ToString() : "") + "</th></tr>");
            // This row shows the reference's display Name, not a URL.
            sb.AppendLine("<tr> <th> <B>Synched Transcript Link</B> </th> <th>" + WebUtility.HtmlEncode((owner != null) ? owner.Name.ToString() : "") + "</th></tr>");
            if (!string.IsNullOrEmpty(ownerEmail))
            {
                sb.AppendLine("<tr> <th> <B>Assigned Survey Owner Email</B></th><th>" + WebUtility.HtmlEncode(ownerEmail) + "</th></tr>");
            }
            sb.AppendLine("<tr> <th> <B>Email CC Distribution(s)</B></th> <th>" + WebUtility.HtmlEncode(cc) + "</th></tr>");
            sb.Append("</table>");
            sb.Append("<br/><table border=\"1\">");
            sb.Append("<tr> <th> <B>Question</B></th> <th> <B>Response</B></th>");
            sb.Append("</tr>");

            if (_logger.IsInfoEnabled)
                _logger.Info("Created the Email Body: " + contact.Id.ToString());

            // Surveys are matched when new_transactionnumber equals the updated record's id as a
            // string. The match therefore depends on that field holding the Guid in the default
            // hyphenated form.
            EntityCollection csEntities = GetAllCustomerSurveyByTransactionID(PostEntityImage.Id.ToString(), service);
            if (csEntities.Entities != null && csEntities.Entities.Count > 0)
            {
                List<string> lstCustomerSurvey = new List<string>();
                foreach (var item in csEntities.Entities)
                {
                    // Surveys without an id are skipped. The ids collected here keep the query's
                    // creation-date order, and that order sets the order of the response rows
                    // below.
                    string csID = "";
                    if (item.Contains("new_customersurveyid"))
                        csID = ((Guid)item.Attributes["new_customersurveyid"]).ToString();
                    if (string.IsNullOrEmpty(csID))
                        continue;
                    else
                        lstCustomerSurvey.Add(csID);
                }

                // Both queries can return null: responses when no survey id was collected, and
                // questions when none match. The loop below checks for null before filtering.
                EntityCollection customerResponses = GetCustomerResponsesByCustomerSurvey(lstCustomerSurvey, service);
                EntityCollection questions = GetAllQuestionsByTranscript(PostEntityImage.Id.ToString(), service);

                if (_logger.IsInfoEnabled)
                    _logger.Info("GetAllRespones and SurveyQuestions for TransID: " + PostEntityImage.Id.ToString());
                // Despite the label, this logs the number of question records fetched, or 0 when
                // that query returned null.
                if (_logger.IsInfoEnabled)
                    _logger.Info("Response Count: " + (questions != null ? questions.Entities.Count : 0).ToString());


                // Adds one row per survey that has at least one response. The first response
                // supplies the row label from pwr_fieldname, and the first matching question
                // supplies the answer from new_response. For example, survey S with responses R1
                // and R2 and question Q gives one row: R1's field name followed by Q's response.
                foreach (string csID in lstCustomerSurvey)
                {
                    List<Entity> filteredResponses = new List<Entity>();
                    if (customerResponses != null && customerResponses.Entities.Count > 0)
                    {
                        // Responses link to a survey through the new_customersurveyquestionsid
                        // lookup. Comparing Guid strings works because both sides come from
                        // Guid.ToString().
                        filteredResponses = customerResponses.Entities.Where(x => x.Contains("new_customersurveyquestionsid") && ((EntityReference)x.Attributes["new_customersurveyquestionsid"]).Id.ToString() == csID).ToList();
                    }
                    if (filteredResponses.Count > 0)
                    {
                        Entity firstResponse = filteredResponses[0];
                        string filterResponseText = firstResponse.Contains("pwr_fieldname") ? firstResponse.Attributes["pwr_fieldname"].ToString() : "";
                        string response = string.Empty;
                        if (questions != null && questions.Entities.Count > 0)
                        {
                            // Questions link to a survey through their own new_customersurveyid
                            // lookup. When none matches, or the matching value is empty, the cell
                            // shows No Response.
                            List<Entity> filteredQuestions = questions.Entities.Where(x => x.Contains("new_customersurveyid") && ((EntityReference)x.Attributes["new_customersurveyid"]).Id.ToString() == csID).ToList();
                            if (filteredQuestions.Count > 0)
                            {
                                Entity question = filteredQuestions[0];
                                if (question != null)
                                    response = question.Contains("new_response") ? question.Attributes["new_response"].ToString() : "";
                            }
                        }
                        sb.Append("<tr><th> <B>" + WebUtility.HtmlEncode(filterResponseText) + " </B></th><th>");
                        sb.Append(string.IsNullOrEmpty(response) ? "No Response" : WebUtility.HtmlEncode(response));
                        sb.Append("</tr>");
                    }
                }
            }
            // Closes the question table whether or not any rows were added, so the body always
            // contains both tables.
            sb.Append("</table>");
            return sb.ToString();
        }

        /// <summary>
        /// This function is used to get the regarding contact.
        /// </summary>
        /// <param name="contactId"></param>
        /// <param name="service"></param>
        private Entity GetContactReference(Guid contactId, IOrganizationService service)
        {
            ColumnSet cs = new ColumnSet(true);
            // Retrieves every column. If the contact does not exist, Retrieve throws, and Execute
            // rethrows the error.
            return service.Retrieve("contact", contactId, cs);
        }//GetContactReference

        /// <summary>
        /// This function is used to get all Customer Survey records by transaction Id.
        /// </summary>
        /// <param name="transactionID"></param>
        /// <param name="service"></param>
        private EntityCollection GetAllCustomerSurveyByTransactionID(string transactionID, IOrganizationService service)
        {
            // All three conditions share one filter, whose default And operator requires every one
            // of them: a matching transaction number, a non-null survey id and statecode 0, the
            // active state.
            FilterExpression filter1 = new FilterExpression();

            ConditionExpression condition1;
            condition1 = new ConditionExpression();
            condition1.AttributeName = "new_transactionnumber";
            condition1.Operator = ConditionOperator.Equal;
            condition1.Values.Add(transactionID);
            filter1.AddCondition(condition1);

            ConditionExpression condition2;
            condition2 = new ConditionExpression();
            condition2.AttributeName = "new_customersurveyid";
            condition2.Operator = ConditionOperator.NotNull;
            filter1.AddCondition(condition2);

            ConditionExpression condition3;
            condition3 = new ConditionExpression();
            condition3.AttributeName = "statecode";
            condition3.Operator = ConditionOperator.Equal;
            condition3.Values.Add(0);
            filter1.AddCondition(condition3);

            // Ascending creation date fixes the order in which surveys appear in the email body.
            OrderExpression order = new OrderExpression();
            order.AttributeName = "createdon";
            order.OrderType = OrderType.Ascending;

            var query = new QueryExpression("new_customersurvey");
            query.ColumnSet.AllColumns = true;
            query.Criteria.AddFilter(filter1);
            query.Orders.Add(order);

            return service.RetrieveMultiple(query);
        }//GetAllCustomerSurveyByTransactionID

        /// <summary>
        /// This function is used to get all customer responses by Customer Survey.
        /// </summary>
        /// <param name="lstCustomerSurvey"></param> 
        /// <param name="service"></param> 
        private EntityCollection GetCustomerResponsesByCustomerSurvey(List<string> lstCustomerSurvey, IOrganizationService service)
        {
            // An empty list returns null instead of running a query whose In condition would have
            // no values.
            if (lstCustomerSurvey.Count == 0 || lstCustomerSurvey == null)
                return null;

            FilterExpression filter1 = new FilterExpression();
            ConditionExpression condition;
            condition = new ConditionExpression();
            condition.AttributeName = "new_customersurveyquestionsid";
            // One In condition lists every collected survey id, so all responses come back in a
            // single query rather than one query per survey.
            condition.Operator = ConditionOperator.In;
            foreach (string id in lstCustomerSurvey)
            {
                condition.Values.Add(id);
            }

            filter1.AddCondition(condition);

            ConditionExpression condition3;
            condition3 = new ConditionExpression();
            // Only active responses, with statecode 0, are included.
            condition3.AttributeName = "statecode";
            condition3.Operator = ConditionOperator.Equal;
            condition3.Values.Add(0);
            filter1.AddCondition(condition3);

            var query = new QueryExpression("new_customerresponse");
            query.ColumnSet.AllColumns = true;
            query.Criteria.AddFilter(filter1);
            return service.RetrieveMultiple(query);
        }//GetCustomerResponsesByCustomerSurvey

        /// <summary>
        /// This function is used to get all questions by transaction Id.
        /// </summary>
        /// <param name="transactionID"></param>
        /// <param name="service"></param>
        private EntityCollection GetAllQuestionsByTranscript(string transactionID, IOrganizationService service)
        {
            FilterExpression filter1 = new FilterExpression();

            ConditionExpression condition1, condition2;
            condition1 = new ConditionExpression();
            // Questions are keyed by pwr_transcriptid, compared against the same record id string
            // that the survey query uses.
            condition1.AttributeName = "pwr_transcriptid";
            condition1.Operator = ConditionOperator.Equal;
            condition1.Values.Add(transactionID);
            filter1.AddCondition(condition1);

            condition2 = new ConditionExpression();
            condition2.AttributeName = "statecode";
            condition2.Operator = ConditionOperator.Equal;
            condition2.Values.Add(0);
            filter1.AddCondition(condition2);


            var query = new QueryExpression("pwr_surveyquestion");
            query.ColumnSet.AllColumns = true;
            query.Criteria.AddFilter(filter1);


            EntityCollection questions = service.RetrieveMultiple(query);
            // Returns null instead of an empty collection when nothing matches. GetContactEmail
            // then finds no question for any survey and prints No Response.
            if (questions.Entities.Count > 0)
                return questions;
            else
                return null;
        }//GetAllQuestionsByTranscripts
    }
}

/*
 * Fills a setting record's question and answer field with an HTML table when the setting is
 * updated. Execute takes the setting's question-number lookup from the Update target, or from the
 * pre-image if the target lacks it, loads that record and passes it with the pre-image to the
 * table builder. The builder chains three queries: active question-number records under that level
 * that have a parent question, the records for those parent ids, and the active default-answer
 * overrides tied to the setting. Each parent question found becomes one table row, and the
 * finished markup is written onto the target. A thread-static logger is created at the start of
 * each run and read by Execute and both builders, so it must exist before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Web.Services.Protocols;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using TelriNia.Xrm.Common;

namespace TelriNia.Xrm.PowerPack.SettingQuestionAnswer
{
    /// <summary>
    /// Plugin for the Update message that fills in the question and answer summary of a setting.
    /// </summary>    
    public class SettingQuestionAnswer : IPlugin
    {
        /// <summary>
        /// Logger of the run on this thread (CRM runs one plug-in instance on several threads at once).
        /// </summary>
        [ThreadStatic]
        private static PluginLogger _logger;
     
        /// <summary>
        /// Provides a mechanism to inject trace code and resolve service instances.
        /// </summary>
        /// <param name="serviceProvider">Injected plugin framework service provider.</param>
        public void Execute(IServiceProvider serviceProvider)
        {                               //Extract the tracing service for use in debugging sandboxed plug-ins.
            // Service instances come from the provider the platform injects; the organization
            // service below acts as the user in context.UserId, so its queries and the retrieve
            // run with that user's access.
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IOrganizationService service = factory.CreateOrganizationService(context.UserId);

            ITracingService tracingService = (ITracingService)serviceProvider.GetService(typeof(ITracingService));

            try
            {
                // Created first inside the try so that the thread-static _logger is set for this
                // run before Execute or the builders read it; the config names the records that
                // hold logger settings and the records that receive log entries.
                _logger = PluginLogger.CreateInstance(new PluginLoggerConfig
                    {
                        ConfigEntityName = "new_pluginconfig",
                        ConfigPrimaryAttributeName = "new_name",
                        ConfigValueAttributeName = "new_value",
                        LogEntityName = "new_pluginlog",
                        LogPrimaryAttributeName = "new_name",
                        LogLevelAttributeName = "new_level",
                        LogMessageAttributeName = "new_message"
                    }, service, tracingService);

                if (_logger.IsInfoEnabled)
                {
                    _logger.Info("Inside the Plugin - SettingQuestionAnswer");
                }


                //GET ENTITY SETTING REFERENCE
                if (context.MessageName.ToLower() == "update" && context.InputParameters.Contains("Target"))
                {
                    //FILTER THE ENTITY SETTING REFERENCE
                    Entity targetEntity = (Entity)context.InputParameters["Target"];

                    // The registered step must supply an image named PreImage; it carries the
                    // setting's stored values, and its Id is later used as the setting id for the
                    // default-answer query.
                    Entity preImageEntity = context.PreEntityImages["PreImage"];

                    if (preImageEntity != null)
                    {
                        // Start from the stored lookup; if neither the image nor the target holds
                        // one, the reference stays null.
                        EntityReference questionReference = preImageEntity.Contains("new_questionnumberid") ? (EntityReference)preImageEntity.Attributes["new_questionnumberid"] : null;
                        // An update that changes the question number takes the new one.
                        if (targetEntity.Contains("new_questionnumberid"))
                            questionReference = (EntityReference)targetEntity.Attributes["new_questionnumberid"];

                        // A setting with no question number ends the run without touching the
                        // target, so new_questionandanswer keeps whatever value it already had.
                        if (questionReference == null)
                            return;

                        if (_logger.IsInfoEnabled)
                        {
                            _logger.Info("Retrieve Question Level.");
                        }

                        // Loads the question-number record with all columns; only its Id is used
                        // afterwards, as the level the table is built from.
                        Entity questionLevelEntity = GetEntityById(questionReference.Id, service);

                        if (_logger.IsInfoEnabled)
                        {
                            _logger.Info("End of Retrieve Question Level.");
                        }

                        // The table is built and written only when the level record is present;
                        // otherwise the target is left unchanged.
                        if (questionLevelEntity != null)
                        {
                            // The pre-image stands in for the setting here because only its Id is
                            // read by the builder.
                            string answer = BuildQuestionAnswerTable(preImageEntity, questionLevelEntity, service);
                           
                            _logger.Info("-----------END OF Logic to Validate Question and Answer Parent Hierarchy-----------");
                            // The logged answer is the full HTML string that is about to be placed
                            // on the target.
                            _logger.Info("Setting Entity Reference :" + preImageEntity.Id.ToString());
                            _logger.Info("Value of Question and Answer :" + answer);


                            // Setting the attribute on the Target entity puts the table into the
                            // update being processed instead of issuing a separate update; the
                            // whole value is replaced on each run.
                            targetEntity["new_questionandanswer"] = answer;                            
                        }
                    }
                }
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                // Each catch rethrows with a bare throw, which keeps the original stack trace; no
                // exception is handled or logged in these blocks.
                throw;
            }
            catch (SoapException ex)
            {
                throw ;
            }
            catch (Exception ex)
            {
                throw ;
            }
        }

        /// <summary>
        /// Builds the same question and answer pairs as BuildQuestionAnswerTable, but as numbered
        /// plain-text lines ending in &lt;br&gt;; with parent questions Colour and Size and a
        /// default answer Red only for Colour, it returns " --1. Question Colour-- Answer 1-Red
        /// &lt;br&gt; --2. Question Size-- Answer 2- &lt;br&gt;". A null question level gives an
        /// empty string.
        /// </summary>
        private string ValidateQuestionAnswerHierarchy(Entity postSetting, Entity questionLevel, IOrganizationService service)
        {
            string strQuestionLevel = string.Empty;
            string strQuestionAnswerHierarchy = string.Empty;
            StringBuilder sb = new StringBuilder();
            if (questionLevel == null) return strQuestionLevel;

            if (_logger.IsInfoEnabled)
            {
                _logger.Info("PreObject Question Level Reference Is ::::" + questionLevel.Id.ToString());
            }

            //Retrieve all the question level
            EntityCollection questionLevels = GetQuestionLevel(questionLevel.Id.ToString(), service);
                        
            // A null or empty result skips straight to returning the empty builder.
            if (questionLevels != null && questionLevels.Entities.Count > 0)
            {
                List<string> questionIdList = new List<string>();
                //Retrieve parents
                foreach (Entity _parentQuestion in questionLevels.Entities)
                {
                    string parentId = "";
                    if (_parentQuestion.Contains("parentquestionid"))
                        parentId = ((EntityReference)_parentQuestion.Attributes["parentquestionid"]).Id.ToString();

                    if (string.IsNullOrEmpty(parentId))
                    {
                        continue;
                    }

                    questionIdList.Add(parentId);

                }
                //Retrieve Answer of each Question Level

                EntityCollection answersCollection= GetAnswers(questionIdList, service);
                                                    
                // Overrides are read for the whole setting in one query; null comes back when
                // there are none, which the checks below account for.
                EntityCollection defaultAnswerForQuestionCollection = GetDefaultAnswerByQuestion(postSetting.Id.ToString(),service);
                if (_logger.IsInfoEnabled)
                {
                    _logger.Info("Step 1. Get default Answer by Question ID for Setting  " + postSetting.Id.ToString());
                }
                if (_logger.IsInfoEnabled)
                {
                    _logger.Info("Step 2. Count of Default Answer(s) found for Setting = " + (defaultAnswerForQuestionCollection != null ? defaultAnswerForQuestionCollection.Entities.Count : 0).ToString());                    
                }

                // The counter advances only when a line is written, so skipped questions leave no
                // gap in the numbering.
                int counter = 1;
                foreach (string questionId in questionIdList)
                {
                    Entity tmp;
                    List<Entity> _answers = new List<Entity>();
                    if (answersCollection != null && answersCollection.Entities.Count > 0)
                    {
                        // Matching is on record Id, so only a returned record whose own Id equals
                        // the parent question id supplies the question name; only the first match
                        // is used.
                        _answers = answersCollection.Entities.Where(t => t.Id.ToString() == questionId).ToList();
                    }
                    if (_answers.Count > 0)
                    {
                        Entity _question = _answers[0];
                        string _questionAnswerName = _question.Contains("new_questionname") ? _question.Attributes["new_questionname"].ToString() : "";
                        string _answerValue = string.Empty;

                        if (_logger.IsInfoEnabled)
                        {
                            _logger.Info("-----------Evaluating default Answer for Question " + _questionAnswerName);
                        }

                        if (defaultAnswerForQuestionCollection != null && defaultAnswerForQuestionCollection.Entities.Count > 0)
                        {
                            // An override applies when its parentquestionid equals this question;
                            // if several match, only the first in query order is read.
                            List<Entity> _defaultAnswer = defaultAnswerForQuestionCollection.Entities.Where(t => t.Contains("parentquestionid") && ((EntityReference)t.Attributes["parentquestionid"]).Id.ToString() == questionId).ToList();
                            if (_defaultAnswer.Count > 0)
                            {
                                tmp = _defaultAnswer[0];

                                if (_logger.IsInfoEnabled)
                                {
                                    _logger.Info("Overwritting Question with default value: " + tmp.Id.ToString());
                                }

                                if (tmp != null) _answerValue = tmp.Contains("new_answernew") ? tmp.Attributes["new_answernew"].ToString() : "";

                                if (_logger.IsInfoEnabled)
                                {
                                    _logger.Info("Answer value " + _answerValue);
                                }
                            }
                        }

                        // Question name and answer are HTML-encoded so markup characters in them
                        // show as text, e.g. A&B becomes A&amp;B, while the surrounding <br> stays
                        // markup.
                        sb.Append(" --"+counter.ToString()+". Question "+WebUtility.HtmlEncode(_questionAnswerName)+"-- Answer " + counter.ToString() + "-" + WebUtility.HtmlEncode(_answerValue) + " <br>");
                        counter++;
                    }

                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns an HTML document with a header row and one row per parent question that the
        /// answers query returns; when no question levels are found, only the header row is
        /// produced.
        /// </summary>
        private string BuildQuestionAnswerTable(Entity postSetting, Entity questionLevel, IOrganizationService service)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<html><body>");
            sb.Append("<table border=\"1\" cellpadding=\"4\" cellspacing=\"0\">");
            sb.Append("<tr><td><b>Question</b></td><td><b>");
            sb.Append("Answer</b>");
            sb.Append("</td></tr>");

            if (_logger.IsInfoEnabled)
            {
                _logger.Info("Building Question and Answer table for Question Level: " + questionLevel.Id.ToString());
            }

            //Retrieve all the question level
            EntityCollection questionLevels = GetQuestionLevel(questionLevel.Id.ToString(), service);

            if (questionLevels.Entities != null && questionLevels.Entities.Count > 0)
            {
                // Parent ids keep the query's new_questionid order, which becomes the row order;
                // duplicates are not removed, so two level records sharing a parent produce that
                // parent's row twice.
                List<string> questionIdList = new List<string>();
                //Retrieve parents
                foreach (Entity _parentQuestion in questionLevels.Entities)
                {
                    string parentId = "";
                    if (_parentQuestion.Contains("parentquestionid"))
                        parentId = ((EntityReference)_parentQuestion.Attributes["parentquestionid"]).Id.ToString();

                    // Records without a parent are skipped here as well as by the NotNull
                    // condition in GetQuestionLevel.
                    if (string.IsNullOrEmpty(parentId))
                    {
                        continue;
                    }

                    questionIdList.Add(parentId);
                }

                // Comes back null when the id list is empty, which the null check inside the loop
                // below handles.
                EntityCollection answersCollection = GetAnswers(questionIdList, service);

                // Overrides are fetched once for the setting and filtered per question in memory,
                // instead of one query per question.
                EntityCollection defaultAnswerForQuestionCollection = GetDefaultAnswerByQuestion(postSetting.Id.ToString(), service);
                if (_logger.IsInfoEnabled)
                {
                    _logger.Info("Get default Answer by Question ID for Setting " + postSetting.Id.ToString());
                }
                if (_logger.IsInfoEnabled)
                {
                    _logger.Info("Count of Default Answer(s) found for Setting = " + (defaultAnswerForQuestionCollection != null ? defaultAnswerForQuestionCollection.Entities.Count : 0).ToString());
                }

                foreach (string questionId in questionIdList)
                {
                    List<Entity> _answers = new List<Entity>();
                    if (answersCollection != null && answersCollection.Entities.Count > 0)
                    {
                        // Only the first returned record whose Id equals the parent id is used for
                        // the row's question name.
                        _answers = answersCollection.Entities.Where(t => t.Id.ToString() == questionId).ToList();
                    }
                    // A parent question with no matching record is left out of the table rather
                    // than shown with a blank name.
                    if (_answers.Count > 0)
                    {
                        Entity _question = _answers[0];
                        string _questionName = _question.Contains("new_questionname") ? _question.Attributes["new_questionname"].ToString() : "";
                        string _answerValue = string.Empty;

                        if (defaultAnswerForQuestionCollection != null && defaultAnswerForQuestionCollection.Entities.Count > 0)
                        {
                            // For example, an override whose parentquestionid is this question and
                            // whose new_answernew is Red fills the answer cell with Red.
                            List<Entity> _defaultAnswer = defaultAnswerForQuestionCollection.Entities.Where(t => t.Contains("parentquestionid") && ((EntityReference)t.Attributes["parentquestionid"]).Id.ToString() == questionId).ToList();
                            if (_defaultAnswer.Count > 0)
                            {
                                Entity tmp = _defaultAnswer[0];
                                if (tmp != null) _answerValue = tmp.Contains("new_answernew") ? tmp.Attributes["new_answernew"].ToString() : "";
                            }
                        }

                        sb.Append("<tr><td>" + WebUtility.HtmlEncode(_questionName) + "</td><td>");
                        // An empty or missing answer becomes &nbsp; so the cell still has content
                        // between its borders.
                        sb.Append(string.IsNullOrEmpty(_answerValue) ? "&nbsp;" : WebUtility.HtmlEncode(_answerValue));
                        sb.Append("</td></tr>");
                    }
                }
            }
            sb.Append("</table></body></html>");
            return sb.ToString();
        }
                        
        /// <summary>
        /// A ColumnSet built with true loads every attribute of the new_questionnumber record.
        /// </summary>
        private Entity GetEntityById(Guid entityId, IOrganizationService service)
        {
          ColumnSet colSet= new ColumnSet(true);
          return service.Retrieve("new_questionnumber", entityId, colSet);
        }

        /// <summary>
        /// value is the question-level id as a string; the three conditions share one filter with
        /// its default And operator, so a record must match the level, have a parent and have
        /// statuscode 1.
        /// </summary>
        private EntityCollection GetQuestionLevel(string value, IOrganizationService service)
        {
            FilterExpression questionLevelFilter = new FilterExpression();

            // Create a Condition on the question number.
            ConditionExpression andCondition = new ConditionExpression();
            andCondition.AttributeName = "new_questionnumber";
            // Set the Condition name to Equal 
            andCondition.Operator = ConditionOperator.Equal;

            andCondition.Values.Add(value);

            questionLevelFilter.AddCondition(andCondition);

            // Only questions that have a parent question.
            ConditionExpression parentCondition = new ConditionExpression();
            parentCondition.AttributeName = "parentquestionid";
            parentCondition.Operator = ConditionOperator.NotNull;

            questionLevelFilter.AddCondition(parentCondition);

            ConditionExpression statusCondition = new ConditionExpression();
            statusCondition.AttributeName = "statuscode";
            // Set the Condition name to Equal 
            statusCondition.Operator = ConditionOperator.Equal;

            statusCondition.Values.Add("1");

            questionLevelFilter.AddCondition(statusCondition);

            // Create an OrderExpression.
            OrderExpression order1 = new OrderExpression();

            // Set the attribute name and the order type.
            order1.AttributeName = "new_questionid";
            // Ascending new_questionid order fixes the order of rows in the table and of lines in
            // the text summary.
            order1.OrderType = OrderType.Ascending;

            // Instantiate a QueryExpression.
            QueryExpression questionLevelQuery = new QueryExpression("new_questionnumber");

            // Set the properties of the QueryExpression.
            questionLevelQuery.ColumnSet.AllColumns = true;
            questionLevelQuery.Criteria.AddFilter(questionLevelFilter);
            questionLevelQuery.Orders.Add(order1);
            

            // Execute the query.
            return service.RetrieveMultiple(questionLevelQuery);

        }

        /// <summary>
        /// Returns null rather than an empty collection when there are no ids, so no In condition
        /// without values is sent.
        /// </summary>
        private EntityCollection GetAnswers(List<string> questionIdList, IOrganizationService service)
        {
            if (questionIdList.Count == 0 || questionIdList == null) return null;

            FilterExpression filter = new FilterExpression();

            ConditionExpression andCondition = new ConditionExpression();
            // Set the condition name to new_questionnumber.
            andCondition.AttributeName = "new_questionnumber";
            // Set the Condition name to In 
            andCondition.Operator = ConditionOperator.In;
            // Each parent id becomes one value of the In condition, so a single query covers every
            // question.
            foreach (string id in questionIdList)
            {
                andCondition.Values.Add(id);
            }
            filter.AddCondition(andCondition);

            // To filter only Active.
            ConditionExpression statusCondition = new ConditionExpression();
            statusCondition.AttributeName = "statuscode";
            // Set the Condition name to Equal 
            statusCondition.Operator = ConditionOperator.Equal;

            statusCondition.Values.Add("1");

            filter.AddCondition(statusCondition);

            // Instantiate a QueryExpression.
            QueryExpression query = new QueryExpression("new_questionnumber");

            // Set the properties of the QueryExpression.
            query.ColumnSet.AllColumns = true;
            query.Criteria.AddFilter(filter);


            // Execute the query.
            return service.RetrieveMultiple(query);
        }

        /// <summary>
        /// pkgId receives the setting's Id; overrides must match it on new_settingwithpackage and
        /// have statuscode 1.
        /// </summary>
        private EntityCollection GetDefaultAnswerByQuestion(string pkgId, IOrganizationService service)
        {
            FilterExpression answerLevelFilter = new FilterExpression();

            // Create a Condition on the setting.
            ConditionExpression pkgCondition = new ConditionExpression();
            pkgCondition.AttributeName = "new_settingwithpackage";
            // Set the Condition name to Equal 
            pkgCondition.Operator = ConditionOperator.Equal;

            pkgCondition.Values.Add(pkgId);

            answerLevelFilter.AddCondition(pkgCondition);

            ConditionExpression statusCondition = new ConditionExpression();
            statusCondition.AttributeName = "statuscode";
            // Set the Condition name to Equal 
            statusCondition.Operator = ConditionOperator.Equal;

            statusCondition.Values.Add("1");

            answerLevelFilter.AddCondition(statusCondition);

            // Instantiate a QueryExpression.
            QueryExpression answerLevelQuery = new QueryExpression("new_defaultansweroverwrite");

            // Set the properties of the QueryExpression.
            answerLevelQuery.ColumnSet.AllColumns = true;
            answerLevelQuery.Criteria.AddFilter(answerLevelFilter);

            // Execute the query.
            EntityCollection retcol = service.RetrieveMultiple(answerLevelQuery);
            // An empty result is turned into null; both builders check for null and for a zero
            // count before filtering, so either form is handled.
            if (retcol.Entities.Count > 0)
                return retcol;
            else
                return null;
        }
    }
}

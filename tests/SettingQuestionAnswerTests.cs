/*
 * Tests the SettingQuestionAnswer plugin by running it in a CrmRun harness against a setting
 * update whose pre-image points at a question level with two parent questions, one of which has a
 * default answer. They check the HTML question-and-answer table written onto the target, and how
 * the table changes when the update carries a different question level. They also check that
 * logging is switched on by a new_pluginconfig record. A last test checks that two interleaved
 * runs on one plugin instance keep their log entries apart.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace TelriNia.Xrm.PowerPack.Tests
{
    public class SettingQuestionAnswerTests
    {
        /// <summary>
        /// Shared by every test, so the pre-image, the default answer and the parent questions'
        /// level rows built in SettingUpdate all refer to the same setting and level.
        /// </summary>
        private static readonly Guid SettingId = Guid.NewGuid();
        private static readonly Guid LevelId = Guid.NewGuid();

        /// <summary>
        /// A setting at question level 3, whose parents are "Which product?" (answered "PowerSurvey" by default)
        /// and "Which region?" (no default answer).
        /// </summary>
        private static CrmRun SettingUpdate()
        {
            // The target holds only the id, so the plugin has to take the question level from the
            // pre-image unless a test sets it on the target.
            CrmRun run = new CrmRun(new Entity("new_setting", SettingId));
            Entity preImage = new Entity("new_setting", SettingId);
            preImage["new_questionnumberid"] = new EntityReference("new_questionnumber", LevelId);
            run.Context.PreEntityImages["PreImage"] = preImage;
            // Stage 20 is the pre-operation stage, so the table written onto the target is checked
            // directly instead of through a later update.
            run.Context.Stage = 20;

            // The level record itself has no fields; parent questions reach it through the level
            // rows that ParentQuestion creates.
            run.Service.Create(new Entity("new_questionnumber", LevelId));
            Guid product = ParentQuestion(run, "Which product?", "1");
            ParentQuestion(run, "Which region?", "2");

            // Ties the answer to both the setting and the product question; the region question
            // gets no such record and so shows an empty cell.
            Entity defaultAnswer = new Entity("new_defaultansweroverwrite");
            defaultAnswer["new_settingwithpackage"] = new EntityReference("new_setting", SettingId);
            defaultAnswer["parentquestionid"] = new EntityReference("new_questionnumber", product);
            defaultAnswer["new_answernew"] = "PowerSurvey";
            defaultAnswer["statuscode"] = new OptionSetValue(1);
            run.Service.Create(defaultAnswer);
            return run;
        }

        /// <summary>
        /// Same setup plus a config record named after the plugin with value "info", which the
        /// logging test shows turns log records on.
        /// </summary>
        private static CrmRun LoggedSettingUpdate()
        {
            CrmRun run = SettingUpdate();
            Entity config = new Entity("new_pluginconfig");
            config["new_name"] = "SettingQuestionAnswer";
            config["new_value"] = "info";
            run.Service.Create(config);
            return run;
        }

        /// <summary>
        /// Creates a parent question that references itself through new_questionnumber, plus a
        /// level row linking it to LevelId with the order string, and returns the parent id so a
        /// default answer can point at it.
        /// </summary>
        private static Guid ParentQuestion(CrmRun run, string name, string order)
        {
            Entity parent = new Entity("new_questionnumber", Guid.NewGuid());
            parent["new_questionname"] = name;
            parent["new_questionnumber"] = new EntityReference("new_questionnumber", parent.Id);
            parent["statuscode"] = new OptionSetValue(1);
            run.Service.Create(parent);

            Entity level = new Entity("new_questionnumber");
            level["new_questionid"] = order;
            level["new_questionnumber"] = new EntityReference("new_questionnumber", LevelId);
            level["parentquestionid"] = new EntityReference("new_questionnumber", parent.Id);
            level["statuscode"] = new OptionSetValue(1);
            run.Service.Create(level);
            return parent.Id;
        }

        [Fact]
        public void UpdateWritesEachParentQuestionWithItsDefaultAnswer()
        {
            CrmRun run = SettingUpdate();

            run.Execute(new SettingQuestionAnswer.SettingQuestionAnswer());

            // The region row has no default answer, so its cell holds &nbsp; instead of being left
            // empty.
            Assert.Equal("<html><body><table border=\"1\" cellpadding=\"4\" cellspacing=\"0\">"
                + "<tr><td><b>Question</b></td><td><b>Answer</b></td></tr>"
                + "<tr><td>Which product?</td><td>PowerSurvey</td></tr>"
                + "<tr><td>Which region?</td><td>&nbsp;</td></tr>"
                + "</table></body></html>", run.Target["new_questionandanswer"]);
        }

        [Fact]
        public void UpdateThatChangesTheQuestionNumberBuildsTheTableOfTheNewOne()
        {
            CrmRun run = SettingUpdate();
            // The new level has no level rows pointing at it, and the target value takes
            // precedence over the pre-image, so only the header row is expected.
            Guid newLevel = run.Service.Create(new Entity("new_questionnumber", Guid.NewGuid()));
            run.Target["new_questionnumberid"] = new EntityReference("new_questionnumber", newLevel);

            run.Execute(new SettingQuestionAnswer.SettingQuestionAnswer());

            Assert.Equal("<html><body><table border=\"1\" cellpadding=\"4\" cellspacing=\"0\">"
                + "<tr><td><b>Question</b></td><td><b>Answer</b></td></tr>"
                + "</table></body></html>", run.Target["new_questionandanswer"]);
        }

        [Fact]
        public void RunLogsOnlyWhenTheConfigIsAtInfo()
        {
            CrmRun silent = SettingUpdate();
            silent.Execute(new SettingQuestionAnswer.SettingQuestionAnswer());
            // Without the config record no new_pluginlog rows are written at all.
            Assert.Empty(silent.Records("new_pluginlog"));

            CrmRun logged = LoggedSettingUpdate();

            logged.Execute(new SettingQuestionAnswer.SettingQuestionAnswer());

            var entries = logged.Records("new_pluginlog");
            Assert.Contains(entries, e => (string)e["new_message"] == "Inside the Plugin - SettingQuestionAnswer");
            Assert.All(entries, e => Assert.Equal("Info", e["new_level"]));
            Entity table = entries.Single(e => ((string)e["new_message"]).StartsWith("Value of Question and Answer :"));
            // new_name holds the first 100 characters of the message, so this also requires the
            // table message to be at least 100 characters long.
            Assert.Equal(((string)table["new_message"]).Substring(0, 100), table["new_name"]);
        }

        [Fact]
        public void UpdatesAtOnceOnTheOnePluginInstanceEachLogThroughTheirOwnService()
        {
            SettingQuestionAnswer.SettingQuestionAnswer plugin = new SettingQuestionAnswer.SettingQuestionAnswer();
            CrmRun first = LoggedSettingUpdate();
            CrmRun second = LoggedSettingUpdate();

            // Both runs share one plugin instance, so equal log counts show that neither run wrote
            // its entries through the other's service.
            first.ExecuteAround(plugin, second);

            Assert.Equal(second.Records("new_pluginlog").Count, first.Records("new_pluginlog").Count);
        }
    }
}

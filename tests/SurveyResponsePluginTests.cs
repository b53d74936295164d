/*
 * Checks that SurveyResponsePlugin, on a pre-operation Create, copies a po_answer string into
 * po_answerdecimal or po_answerdate depending on how it parses, and into neither for free text or
 * "1000000001".
 */
using System;
using Microsoft.Xrm.Sdk;
using TelriNia.Xrm.PowerPack.PowerSurvey.SurveyResponse;
using Xunit;

namespace TelriNia.Xrm.PowerPack.Tests
{
    public class SurveyResponsePluginTests
    {
        [Theory]
        [InlineData("42.5", true, false)]
        [InlineData("2026-12-11", false, true)]
        [InlineData("not sure", false, false)]
        [InlineData("1000000001", false, false)]
        public void AnswerIsCopiedIntoDecimalOrDate(string answer, bool hasDecimal, bool hasDate)
        {
            Entity target = new Entity("po_satisfactionanswer", Guid.NewGuid());
            target["po_answer"] = answer;
            CrmRun run = new CrmRun(target);
            run.Context.MessageName = "Create";
            run.Context.Stage = 20;

            run.Execute(new SurveyResponsePlugin());

            Assert.Equal(hasDecimal, target.Contains("po_answerdecimal"));
            Assert.Equal(hasDate, target.Contains("po_answerdate"));
            // Attribute arguments cannot be decimal or DateTime, so the expected values are
            // written here and checked only for the cases that set them.
            if (hasDecimal)
                Assert.Equal(42.5m, target["po_answerdecimal"]);
            if (hasDate)
                Assert.Equal(new DateTime(2026, 12, 11), target["po_answerdate"]);
        }
    }
}

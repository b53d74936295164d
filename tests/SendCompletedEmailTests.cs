/*
 * xUnit tests that run the SendCompletedEmail plug-in through CrmRun on an in-memory organization
 * seeded by TranscriptUpdate, then check the email records left behind. They cover the recipients,
 * sender, subject, HTML body and state of the email after a post-operation Update. Other tests
 * check how the contact's address field becomes recipients, and that other message and stage pairs
 * create no email. The last test checks that two overlapping runs of one plug-in instance each
 * write their log entries into their own organization.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using TelriNia.Xrm.PowerPack.CompleteSurvey;
using Xunit;

namespace TelriNia.Xrm.PowerPack.Tests
{
    public class SendCompletedEmailTests
    {
        /// <summary>
        /// Shared by every test, so two runs in one test use the same ids; each CrmRun still has
        /// its own OrganizationService.
        /// </summary>
        private static readonly Guid OwnerId = Guid.NewGuid();
        private static readonly Guid TranscriptId = Guid.NewGuid();

        /// <summary>
        /// A completed transcript owned by a system user, regarding a contact with the given email,
        /// and one customer survey of the transcript answered "Very satisfied".
        /// </summary>
        private static CrmRun TranscriptUpdate(string contactAddresses)
        {
            // The target carries only the id; the name, owner, regarding contact, cc and
            // description that the body shows are set only on the "PostImage" image.
            CrmRun run = new CrmRun(new Entity("pwr_transcript", TranscriptId));
            Entity postImage = new Entity("pwr_transcript", TranscriptId);
            postImage["new_name"] = "Transcript 7";
            postImage["ownerid"] = new EntityReference("systemuser", OwnerId) { Name = "Alex Owner" };
            postImage["regardingobjectid"] = new EntityReference("contact", Guid.NewGuid()) { Name = "Robin Customer" };
            postImage["pwr_cc"] = "team@contoso.com";
            postImage["description"] = "Survey completed";
            run.Context.PostEntityImages["PostImage"] = postImage;

            // The owner and contact records match the ids in the post image; the contact's
            // emailaddress1 holds the raw address list being tested.
            Entity owner = new Entity("systemuser", OwnerId);
            owner["internalemailaddress"] = "alex@contoso.com";
            run.Service.Create(owner);

            Entity regarding = new Entity("contact", ((EntityReference)postImage["regardingobjectid"]).Id);
            regarding["fullname"] = "Robin Customer";
            regarding["emailaddress1"] = contactAddresses;
            run.Service.Create(regarding);

            // The customer survey refers to the transcript by its id as a string, the response
            // holds the question text, and the survey question links transcript and survey and
            // holds the answer. Together they make the one question row the body is expected to
            // contain.
            Entity customerSurvey = new Entity("new_customersurvey");
            customerSurvey["new_transactionnumber"] = TranscriptId.ToString();
            customerSurvey["statecode"] = new OptionSetValue(0);
            Guid customerSurveyId = run.Service.Create(customerSurvey);

            Entity response = new Entity("new_customerresponse");
            response["new_customersurveyquestionsid"] = new EntityReference("new_customersurvey", customerSurveyId);
            response["pwr_fieldname"] = "How satisfied are you?";
            response["statecode"] = new OptionSetValue(0);
            run.Service.Create(response);

            Entity question = new Entity("pwr_surveyquestion");
            question["pwr_transcriptid"] = new EntityReference("pwr_transcript", TranscriptId);
            question["new_customersurveyid"] = new EntityReference("new_customersurvey", customerSurveyId);
            question["new_response"] = "Very satisfied";
            question["statecode"] = new OptionSetValue(0);
            run.Service.Create(question);
            return run;
        }

        [Fact]
        public void PostUpdateSendsTheSurveyFromTheOwnerToEachContactAddress()
        {
            // Three addresses separated by a semicolon and a comma must give three recipients in
            // order, while the body repeats the field unchanged.
            CrmRun run = TranscriptUpdate("robin@fabrikam.com;manager@fabrikam.com,lead@fabrikam.com");

            run.Execute(new SendCompletedEmail());

            Entity email = Assert.Single(run.Records("email"));
            Assert.Equal(new[] { "robin@fabrikam.com", "manager@fabrikam.com", "lead@fabrikam.com" },
                ((EntityCollection)email["to"]).Entities.Select(p => (string)p["addressused"]));
            Assert.Equal(OwnerId, ((EntityCollection)email["from"]).Entities[0].GetAttributeValue<EntityReference>("partyid").Id);
            Assert.Equal("Survey completed", email["subject"]);
            string body = (string)email["description"];
            Assert.Contains("<th>Transcript 7</th>", body);
            Assert.Contains("<th>Robin Customer</th>", body);
            // These strings match the markup exactly, spaces included, so any change to the
            // plug-in's HTML spacing fails them.
            Assert.Contains("<B>Assigned Survey Owner Email</B></th><th>robin@fabrikam.com;manager@fabrikam.com,lead@fabrikam.com</th>", body);
            Assert.Contains("<B>Email CC Distribution(s)</B></th> <th>team@contoso.com</th>", body);
            Assert.Contains("<tr><th> <B>How satisfied are you? </B></th><th>Very satisfied</tr>", body);
            // The email ends in statecode 1, unlike the 0 given to the seeded records.
            Assert.Equal(1, email.GetAttributeValue<OptionSetValue>("statecode").Value);
        }

        /// <summary>
        /// One case with comma-separated addresses and one with a single address, which becomes the
        /// only recipient.
        /// </summary>
        [Theory]
        [InlineData("alex@contoso.com,manager@contoso.com", new[] { "alex@contoso.com", "manager@contoso.com" })]
        [InlineData("alex@contoso.com", new[] { "alex@contoso.com" })]
        public void AddressListIsSplitOnCommasOrTakenWhole(string contactAddresses, string[] addresses)
        {
            CrmRun run = TranscriptUpdate(contactAddresses);

            run.Execute(new SendCompletedEmail());

            Assert.Equal(addresses, ((EntityCollection)run.Records("email").Single()["to"]).Entities.Select(p => (string)p["addressused"]));
        }

        /// <summary>
        /// Each case moves either the message or the stage away from the Update at stage 40 that
        /// CrmRun sets, so each check must stop the plug-in on its own.
        /// </summary>
        [Theory]
        [InlineData("Update", 20)]
        [InlineData("Create", 40)]
        public void OtherStepsSendNothing(string message, int stage)
        {
            CrmRun run = TranscriptUpdate("alex@contoso.com");
            run.Context.MessageName = message;
            run.Context.Stage = stage;

            run.Execute(new SendCompletedEmail());

            Assert.Empty(run.Records("email"));
        }

        [Fact]
        public void UpdatesAtOnceOnTheOnePluginInstanceEachLogThroughTheirOwnService()
        {
            // One instance serves both runs, as a CRM server reuses a plug-in instance across
            // requests.
            SendCompletedEmail plugin = new SendCompletedEmail();
            CrmRun first = TranscriptUpdate("alex@contoso.com");
            CrmRun second = TranscriptUpdate("alex@contoso.com");
            foreach (CrmRun run in new[] { first, second })
            {
                // An Info level in each organization's config record turns logging on, so both
                // runs have log entries to count.
                Entity config = new Entity("new_loggerconfig");
                config["new_loglevel"] = "Info";
                run.Service.Create(config);
            }

            // The first run is held at its first trace line while the second run completes, and is
            // then released to finish.
            first.ExecuteAround(plugin, second);

            // If both runs wrote through one service, one organization would hold every entry and
            // the other none, and the counts would differ.
            Assert.Equal(second.Records("new_logentry").Count, first.Records("new_logentry").Count);
        }
    }
}

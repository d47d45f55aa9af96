/*
 * Drives MyWorkflow end to end through RequestHost, which submits a form as an initiator and then
 * approves or rejects on behalf of the current holder. The assertions fix the routing: who holds
 * the document after each step, which chosen value leads through which approvers, and how many
 * approvals complete the workflow. They also check what the trail, the termination flag and the
 * completed workflow's outputs contain after approval or rejection.
 */
namespace MIBERA.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Workflow.Activities;
    using Xunit;

    public class MyWorkflowTests
    {
        [Fact]
        public void SubmitImportsTheFormAndWaitsForTheFirstApprover()
        {
            Dictionary<string, string> form = new Dictionary<string, string>
            {
                { "wfTextBoxOnly16413", "ISO 9001" },
                { "chkDelete", "on" },
                { "wfRadioButtonList16411Text", "Other" },
                { "wfRadioButtonList16411Value", "9" },
            };
            using (RequestHost host = new RequestHost("alice", form))
            {
                // Right after submission, the workflow has already handed the document to the
                // initiator and then to the first approver, and it waits there for a decision.
                Assert.Equal("TREID", host.Document.Holder);
                Assert.Equal(new[] { "handed to alice", "handed to TREID, Thomas Frank Reid <t.reid@corp.example>" }, host.Document.Trail);

                // For this form, with the radio value "9", four approvals complete the workflow.
                // The choice "4" below needs five.
                for (int level = 0; level < 4; level++)
                {
                    host.Approve();
                }

                Assert.NotNull(host.Outputs);
                foreach (KeyValuePair<string, string> field in form)
                {
                    // Each submitted field comes back among the completed workflow's outputs under
                    // its own name, which shows that the import step copied the form into the
                    // workflow's properties.
                    Assert.Equal(field.Value, host.Outputs[field.Key]);
                }
                Assert.Equal("alice", host.Outputs["Initiator"]);
            }
        }

        /// <summary>
        /// The chosen value alone decides the second, third and fourth holders. Rows "2" and "3"
        /// differ only at the fourth level.
        /// </summary>
        [Theory]
        [InlineData("1", "NCOLE", "HWALSH", "LBENNETT")]
        [InlineData("2", "GPRICE", "HWALSH", "BTURNER")]
        [InlineData("3", "GPRICE", "HWALSH", "SMORGAN")]
        [InlineData("4", "OBRADLEY", "HWALSH", "LBENNETT")]
        [InlineData("5", "HWALSH", "BTURNER", "LBENNETT")]
        public void FirstApprovalRoutesByTheChosenValue(string choice, string second, string third, string fourth)
        {
            using (RequestHost host = RequestHost.Submit(choice))
            {
                List<string> holders = new List<string>();
                // Only three approvals are made, so every row stops before the last level and
                // records the holder after each step.
                for (int level = 0; level < 3; level++)
                {
                    host.Approve();
                    holders.Add(host.Document.Holder);
                }

                Assert.Equal(new[] { second, third, fourth }, holders);
            }
        }

        [Fact]
        public void EachApprovalHandsOnUntilTheLastCompletes()
        {
            using (RequestHost host = RequestHost.Submit("4"))
            {
                List<string> holders = new List<string> { host.Document.Holder };
                // Outputs stays null after each of the first four approvals, which shows that the
                // workflow has not completed yet. Only the fifth approval, after the loop,
                // completes it.
                for (int level = 0; level < 4; level++)
                {
                    host.Approve();
                    Assert.Null(host.Outputs);
                    holders.Add(host.Document.Holder);
                }
                host.Approve();

                Assert.Equal(new[] { "TREID", "OBRADLEY", "HWALSH", "LBENNETT", "PHOLLOWAY" }, holders);
                Assert.NotNull(host.Outputs);
                Assert.False(host.Terminated);
                // The approver who appears on other paths is skipped entirely for choice "4", not
                // handed the document and passed over.
                Assert.DoesNotContain(host.Document.Trail, entry => entry.Contains("DFLEMING"));
                Assert.Equal("Approve by PHOLLOWAY", host.Document.Trail.Last());
            }
        }

        [Fact]
        public void RejectSendsTheDocumentBackAndEndsTheWorkflow()
        {
            using (RequestHost host = RequestHost.Submit("1"))
            {
                host.Approve();
                // Rejecting at the second level ends the workflow terminated, with no outputs, and
                // hands the document back to the initiator right after recording the rejection.
                host.Reject();

                Assert.True(host.Terminated);
                Assert.Null(host.Outputs);
                Assert.Equal("alice", host.Document.Holder);
                Assert.Equal(new[] { "Reject by NCOLE", "handed to alice" }, host.Document.Trail.Skip(host.Document.Trail.Count - 2));
                // Once the workflow has terminated, no instance waits for events, so any further
                // approval fails to deliver.
                Assert.Throws<EventDeliveryFailedException>(() => host.Approve());
            }
        }

        [Fact]
        public void FieldMissingFromTheFormTakesTheParameterValue()
        {
            // Only chkDelete is posted. The other imported fields fall back to their parameter
            // values, which the assertions below show to be empty strings.
            using (RequestHost host = new RequestHost("alice", new Dictionary<string, string> { { "chkDelete", "on" } }))
            {
                for (int level = 0; level < 4; level++)
                {
                    host.Approve();
                }

                Assert.NotNull(host.Outputs);
                Assert.Equal("on", host.Outputs["chkDelete"]);
                Assert.Equal(string.Empty, host.Outputs["wfTextBoxOnly16413"]);
                Assert.Equal(string.Empty, host.Outputs["wfRadioButtonList16411Value"]);
            }
        }

        [Fact]
        public void RejectWithoutAnInitiatorStepLeavesTheDocumentWithTheRejecter()
        {
            // On the choice "4" path, a rejection at the second level also terminates the
            // workflow. Here no hand-back follows, so the rejecter stays the holder and the
            // rejection is the trail's last entry.
            using (RequestHost host = RequestHost.Submit("4"))
            {
                host.Approve();
                host.Reject();

                Assert.True(host.Terminated);
                Assert.Equal("OBRADLEY", host.Document.Holder);
                Assert.Equal("Reject by OBRADLEY", host.Document.Trail.Last());
            }
        }
    }
}

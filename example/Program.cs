/*
 * Runs one certification request from the command line. The arguments become the form of a
 * Document, and MyWorkflow is started on a WorkflowRuntime whose ExternalDataExchangeService
 * carries DocumentService's two events to the workflow. Then the user's decisions are raised for
 * that one instance until the workflow ends. The Document object is shared: the workflow's
 * activities set its Holder and add to its Trail, and Program reads both after every step. The
 * loop stops when the WorkflowCompleted or WorkflowTerminated handler sets ended, or when input
 * runs out while the request still waits.
 */
namespace MIBERA.Example
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Workflow.Activities;
    using System.Workflow.Runtime;
    using MIBERA.Workflow.DocumentBase;

    /// <summary>
    /// Does the host's part that the web form did: submits a certification request as INITIATOR
    /// with the posted fields FIELD=VALUE, then raises each approve or reject read from standard input.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The first argument is the initiator. Every later argument needs an '=' after at
            // least one character, so "=x" (index 0) and "x" (index -1) both give the usage text
            // and exit code 2.
            if (args.Length == 0 || args.Skip(1).Any(pair => pair.IndexOf('=') < 1))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- INITIATOR [FIELD=VALUE ...]");
                return 2;
            }
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in args.Skip(1))
            {
                // Splits at the first '=', so "a=b=c" gives field a the value "b=c". A field given
                // twice keeps its last value.
                form[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
            }

            // This same instance goes to the workflow as its Document argument, so the holder and
            // trail that Holder reads below are the ones the activities write.
            Document document = new Document(form);
            string ended = null;
            using (WorkflowRuntime runtime = new WorkflowRuntime())
            {
                ExternalDataExchangeService exchange = new ExternalDataExchangeService();
                runtime.AddService(exchange);
                DocumentService service = new DocumentService();
                exchange.AddService(service);
                // ended stays null while the workflow waits. Either handler ends the while loop
                // below on its next check.
                runtime.WorkflowCompleted += (sender, e) => ended = "completed";
                runtime.WorkflowTerminated += (sender, e) => ended = "terminated";
                runtime.StartRuntime();

                // One Guid names the instance at creation, is passed in as WFInstanceID, and
                // addresses every approve or reject event to this workflow.
                Guid instanceId = Guid.NewGuid();
                Dictionary<string, object> arguments = new Dictionary<string, object>
                {
                    { "Initiator", args[0] },
                    { "Document", document },
                    { "WFInstanceID", instanceId },
                };
                runtime.CreateWorkflow(typeof(MyWorkflow), arguments, instanceId).Start();

                while (ended == null)
                {
                    Console.WriteLine("The document is with " + Holder(document) + ".");
                    string line = Console.ReadLine();
                    // Input has ended before the workflow did. Returning here disposes the runtime
                    // with the request unfinished and still exits with 0.
                    if (line == null)
                    {
                        Console.WriteLine("The request still waits, with " + Holder(document) + ".");
                        return 0;
                    }
                    switch (line.Trim())
                    {
                        case "approve":
                            // The event carries instanceId, so the exchange service can route it
                            // to this workflow and not to any other.
                            service.ApproveDocument(instanceId);
                            break;
                        case "reject":
                            service.RejectDocument(instanceId);
                            break;
                        default:
                            Console.WriteLine("Type approve or reject.");
                            break;
                    }
                }
            }
            // ended is "completed" or "terminated", whichever handler ran.
            Console.WriteLine("The workflow " + ended + "; the document is with " + Holder(document) + ". Its trail:");
            foreach (string entry in document.Trail)
            {
                Console.WriteLine("  " + entry);
            }
            return 0;
        }

        /// <summary>The holder's user name, with the name and e-mail that the trail gave at the hand-over.</summary>
        private static string Holder(Document document)
        {
            string handedTo = "handed to " + document.Holder;
            // Finds the latest hand-over to the holder. An entry "handed to U, N <e>" gives "U, N
            // <e>", and an exact "handed to U" gives "U". The ", " suffix keeps holder U from
            // matching "handed to UX". With no such entry, the plain user name is shown.
            string handOver = document.Trail.LastOrDefault(entry => entry == handedTo || entry.StartsWith(handedTo + ", ", StringComparison.Ordinal));
            return handOver == null ? document.Holder : handOver.Substring("handed to ".Length);
        }
    }
}

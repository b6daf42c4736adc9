/*
 * Attaches a StringWriter listener to the process-wide Trace listeners and traces at each level
 * through a tracer created at Warning. It then lowers the tracer to Verbose with TraceFast on and
 * checks which lines reached the text. The listener is removed in finally, so it stops collecting
 * trace output from other tests even if a call throws.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ElvoDex.Tests
{
    public class TracingTests
    {
        [Fact]
        public void WritesOnlyAtOrAboveItsLevel()
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                // At level Warning, the verbose and info calls below are dropped, and the warning
                // and error calls are written.
                var tracer = new Zalmetix.Tracing.ZalmetixTrace("TestSwitch", "test", TraceLevel.Warning);
                tracer.TraceVerbose("verbose {0}", 1);
                tracer.TraceInfo("info {0}", 2);
                tracer.TraceWarning("warning {0}", 3);
                tracer.TraceError("error {0}", 4);
                tracer.SetTraceLevel(TraceLevel.Verbose);
                // The expected verbose line has no "in" method name, unlike the warning line,
                // which names the calling test method.
                tracer.TraceFast = true;
                tracer.TraceVerbose("now verbose {0}", 5);
                // Flushing before removal makes sure the buffered text is in the writer when it is
                // read below.
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            string log = writer.ToString();
            Assert.DoesNotContain("verbose 1", log);
            Assert.DoesNotContain("info 2", log);
            Assert.Contains("TestSwitch Warning in WritesOnlyAtOrAboveItsLevel", log);
            Assert.Contains("warning 3", log);
            Assert.Contains("TestSwitch Error ", log);
            Assert.Contains("TestSwitch Verbose now verbose 5", log);
        }
    }
}

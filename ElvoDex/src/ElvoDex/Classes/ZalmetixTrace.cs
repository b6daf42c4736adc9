/*
 * Wraps a TraceSwitch and writes level-tagged lines through System.Diagnostics.Trace. The
 * constructor names the switch, so a switch with that name in application configuration can set
 * its level, and setTraceLevel overrides the level at run time. Each of the four trace methods
 * builds one line from local time, switch display name, level, optionally the caller's method and
 * line number, and the message. It writes that line only if the switch allows that level.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace ElvoDex.Classes
{
    public class ZalmetixTrace
    {
        private readonly TraceSwitch traceSwitch;
        /// <summary>
        /// When true, all four trace methods skip the stack walk and leave out the caller name and
        /// line number; the default is false.
        /// </summary>
        public bool traceFast;

        public ZalmetixTrace(string TraceSwitchName, string TraceSwitchDescription, TraceLevel defaultTraceLevel)
        {
            // The TraceLevel becomes the string TraceSwitch takes as its default value, which is
            // used when configuration gives no level; any value outside the five cases falls back
            // to Off.
            string traceDefaultSwitchLevel = "Off";
            switch (defaultTraceLevel)
            {
                case TraceLevel.Error:
                    traceDefaultSwitchLevel = "Error";
                    break;
                case TraceLevel.Info:
                    traceDefaultSwitchLevel = "Info";
                    break;
                case TraceLevel.Off:
                    traceDefaultSwitchLevel = "Off";
                    break;
                case TraceLevel.Verbose:
                    traceDefaultSwitchLevel = "Verbose";
                    break;
                case TraceLevel.Warning:
                    traceDefaultSwitchLevel = "Warning";
                    break;
                default:
                    traceDefaultSwitchLevel = "Off";
                    break;
            }

            this.traceSwitch = new TraceSwitch(TraceSwitchName, TraceSwitchDescription, traceDefaultSwitchLevel);
        }

        /// <summary>
        /// No default value is given, so the level comes from configuration, and the switch stays
        /// Off otherwise.
        /// </summary>
        public ZalmetixTrace(string TraceSwitchName, string TraceSwitchDescription)
        {
            this.traceSwitch = new TraceSwitch(TraceSwitchName, TraceSwitchDescription);
        }

        public void setTraceLevel(TraceLevel level)
        {
            // Replaces the default or configured level for this instance's switch only.
            traceSwitch.Level = level;
        }

        public void TraceVerbose(string message)
        {
            // Write the message to the trace listener specified
            var mysb = new StringBuilder();
            // Example line: "<local time> MySwitch Verbose in Foo Ln:42 text", or "<local time>
            // MySwitch Verbose text" when traceFast is set.
            mysb.Append(DateTime.Now);
            mysb.Append(" ");
            mysb.Append(traceSwitch.DisplayName);
            mysb.Append(" Verbose ");
            if (!traceFast)
            {
                mysb.Append("in ");
                var stack = new StackTrace(true);
                // Frame 1 is the method that called this trace method; its line number is 0 when
                // no symbol file is available.
                var frame = stack.GetFrame(1);
                mysb.Append(frame.GetMethod().Name);
                mysb.Append(" Ln:");
                mysb.Append(frame.GetFileLineNumber());
                mysb.Append(" ");
            }
            mysb.Append(message);
            // The whole line, stack walk included, is built before the level is checked;
            // TraceVerbose is true only at Verbose.
            Trace.WriteLineIf(traceSwitch.TraceVerbose, mysb.ToString());
        }

        public void TraceInfo(string message)
        {
            // Write the message to the trace listener specified
            var mysb = new StringBuilder();
            mysb.Append(DateTime.Now);
            mysb.Append(" ");
            mysb.Append(traceSwitch.DisplayName);
            mysb.Append(" Info ");
            if (!traceFast)
            {
                mysb.Append("in ");
                var stack = new StackTrace(true);
                var frame = stack.GetFrame(1);
                mysb.Append(frame.GetMethod().Name);
                mysb.Append(" Ln:");
                mysb.Append(frame.GetFileLineNumber());
                mysb.Append(" ");
            }
            mysb.Append(message);
            // TraceInfo is true at Info or Verbose.
            Trace.WriteLineIf(traceSwitch.TraceInfo, mysb.ToString());
        }

        public void TraceWarning(string message)
        {
            // Write the message to the trace listener specified
            var mysb = new StringBuilder();
            mysb.Append(DateTime.Now);
            mysb.Append(" ");
            mysb.Append(traceSwitch.DisplayName);
            mysb.Append(" Warning ");
            if (!traceFast)
            {
                mysb.Append("in ");
                var stack = new StackTrace(true);
                var frame = stack.GetFrame(1);
                mysb.Append(frame.GetMethod().Name);
                mysb.Append(" Ln:");
                mysb.Append(frame.GetFileLineNumber());
                mysb.Append(" ");
            }
            mysb.Append(message);
            // TraceWarning is true at Warning, Info or Verbose.
            Trace.WriteLineIf(traceSwitch.TraceWarning, mysb.ToString());
        }

        public void TraceError(string message)
        {
            // Write the message to the trace listener specified
            var mysb = new StringBuilder();
            mysb.Append(DateTime.Now);
            mysb.Append(" ");
            mysb.Append(traceSwitch.DisplayName);
            mysb.Append(" Error ");
            if (!traceFast)
            {
                mysb.Append("in ");
                var stack = new StackTrace(true);
                var frame = stack.GetFrame(1);
                mysb.Append(frame.GetMethod().Name);
                mysb.Append(" Ln:");
                mysb.Append(frame.GetFileLineNumber());
                mysb.Append(" ");
            }
            mysb.Append(message);
            // TraceError is true at every level except Off.
            Trace.WriteLineIf(traceSwitch.TraceError, mysb.ToString());
        }
    }
}

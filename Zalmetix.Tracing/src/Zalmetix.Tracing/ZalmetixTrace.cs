/*
 * Wraps a System.Diagnostics TraceSwitch so callers can write timestamped, formatted trace lines
 * at four severities, each sent to Trace only when the switch level allows it. Every trace method
 * builds the same prefix: local time, the switch's display name and the severity word. Unless
 * TraceFast is set, it then adds the calling method's name and source line number before the
 * formatted message. The level is set by a constructor and can be changed later with
 * SetTraceLevel.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Zalmetix.Tracing
{
    public class ZalmetixTrace
    {
        /// <summary>
        /// Every trace method reads this switch's level at the moment it writes.
        /// </summary>
        private readonly TraceSwitch _traceSwitch;
        /// <summary>
        /// Setting this to true skips the stack trace capture, leaving only time, switch name,
        /// severity and message.
        /// </summary>
        public bool TraceFast = false;

        public ZalmetixTrace(string traceSwitchName, string traceSwitchDescription, TraceLevel defaultTraceLevel)
        {
            string lvl;
            // The three-argument TraceSwitch constructor takes its default level as a string, so
            // the enum is mapped to its name here. Any value outside the five named levels falls
            // back to "Off".
            switch (defaultTraceLevel)
            {
                case TraceLevel.Error:
                    lvl = "Error";
                    break;
                case TraceLevel.Info:
                    lvl = "Info";
                    break;
                case TraceLevel.Off:
                    lvl = "Off";
                    break;
                case TraceLevel.Verbose:
                    lvl = "Verbose";
                    break;
                case TraceLevel.Warning:
                    lvl = "Warning";
                    break;
                default:
                    lvl = "Off";
                    break;
            }

            _traceSwitch = new TraceSwitch(traceSwitchName, traceSwitchDescription, lvl);
        }

        /// <summary>
        /// Passes no default, so the starting level is left to TraceSwitch's own handling.
        /// </summary>
        public ZalmetixTrace(string traceSwitchName, string traceSwitchDescription)
        {
            _traceSwitch = new TraceSwitch(traceSwitchName, traceSwitchDescription);
        }

        /// <summary>
        /// Takes effect on the next trace call, because each call checks the switch when it writes.
        /// </summary>
        public void SetTraceLevel(TraceLevel level)
        {
            _traceSwitch.Level = level;
        }

        public void TraceVerbose(string format, params object[] args)
        {
           StringBuilder traceLine = new StringBuilder();
            traceLine.Append(DateTime.Now);
            traceLine.Append(" ");
            traceLine.Append(_traceSwitch.DisplayName);
            traceLine.Append(" Verbose ");
            if (!TraceFast)
            {
                traceLine.Append("in ");
                // Passing true asks for file information so a line number can be read. Frame 0 is
                // this method and frame 1 is its direct caller. The line number comes out as 0
                // when no symbol information is available.
                StackTrace st = new StackTrace(true);
                StackFrame sf = st.GetFrame(1);
                traceLine.Append(sf.GetMethod().Name);
                traceLine.Append(" Ln:");
                traceLine.Append(sf.GetFileLineNumber());
                traceLine.Append(" ");
               
            }
            // Formatting and the stack capture both run before the level check, so they cost time
            // even when nothing is written. A bad format string throws at any level.
            traceLine.Append(string.Format(format, args));
           
            // Writes only when the level is Verbose.
            Trace.WriteLineIf(_traceSwitch.TraceVerbose, traceLine.ToString());
           
           
        }

        /// <summary>
        /// Same layout as TraceVerbose, with the word Info.
        /// </summary>
        public void TraceInfo(string format, params object[] args)
        {
            StringBuilder traceLine = new StringBuilder();
            traceLine.Append(DateTime.Now);
            traceLine.Append(" ");
            traceLine.Append(_traceSwitch.DisplayName);
            traceLine.Append(" Info ");
            if (!TraceFast)
            {
                traceLine.Append("in ");
                StackTrace st = new StackTrace(true);
                StackFrame sf = st.GetFrame(1);
                traceLine.Append(sf.GetMethod().Name);
                traceLine.Append(" Ln:");
                traceLine.Append(sf.GetFileLineNumber());
                traceLine.Append(" ");
            }
            traceLine.Append(string.Format(format, args));

            // Written at Info or Verbose; at Warning the line is built but dropped.
            Trace.WriteLineIf(_traceSwitch.TraceInfo, traceLine.ToString());
        }

        public void TraceWarning(string format, params object[] args)
        {
            StringBuilder traceLine = new StringBuilder();
            traceLine.Append(DateTime.Now);
            traceLine.Append(" ");
            traceLine.Append(_traceSwitch.DisplayName);
            traceLine.Append(" Warning ");
            if (!TraceFast)
            {
                traceLine.Append("in ");
                StackTrace st = new StackTrace(true);
                StackFrame sf = st.GetFrame(1);
                traceLine.Append(sf.GetMethod().Name);
                traceLine.Append(" Ln:");
                traceLine.Append(sf.GetFileLineNumber());
                traceLine.Append(" ");
            }
            traceLine.Append(string.Format(format, args));

            // Written at Warning, Info or Verbose.
            Trace.WriteLineIf(_traceSwitch.TraceWarning, traceLine.ToString());

        }

        public void TraceError(string format, params object[] args)
        {
            StringBuilder traceLine = new StringBuilder();
            traceLine.Append(DateTime.Now);
            traceLine.Append(" ");
            traceLine.Append(_traceSwitch.DisplayName);
            traceLine.Append(" Error ");
            if (!TraceFast)
            {
                traceLine.Append("in ");
                StackTrace st = new StackTrace(true);
                StackFrame sf = st.GetFrame(1);
                traceLine.Append(sf.GetMethod().Name);
                traceLine.Append(" Ln:");
                traceLine.Append(sf.GetFileLineNumber());
                traceLine.Append(" ");
            }
            traceLine.Append(string.Format(format, args));

            // Written at every level except Off.
            Trace.WriteLineIf(_traceSwitch.TraceError, traceLine.ToString());
        }
    }
}

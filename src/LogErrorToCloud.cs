/*
 * An exception that carries a caller-supplied message and stack trace, and returns them unchanged
 * from Message and StackTrace instead of the values the runtime would capture.
 */
using UnityEngine;
using System;

namespace SOLRETOR
{
    public class LogErrorToCloud : System.Exception
    {
        private string message;
        private string stackTrace;

        public LogErrorToCloud(string message, string stackTrace)
        {
            this.message = message;
            this.stackTrace = stackTrace;
        }

        public override string Message
        {
            get
            {
                return message;
            }
        }

        public override string StackTrace
        {
            get
            {
                return stackTrace;
            }
        }
    }
}

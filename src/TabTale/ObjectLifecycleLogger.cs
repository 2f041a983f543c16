/*
 * Logs an object's construction, Awake, Start and OnDestroy through CoreLogger, with each message
 * prefixed by the object's name (the construction's by the class name, as Unity allows no name read
 * in a constructor) and sent at the severity chosen in reportingSeverity. GetSeverity turns the enum
 * into the integer level that CoreLogger.Log takes. Log is the single path the three later hooks
 * share, so a duplicated object shows up as repeated messages.
 */
using System;
using UnityEngine;

namespace TabTale
{
    /// <summary>
    /// An amenity class to log the lifecycle of an object;
    /// useful mostly when debugging UI modules,
    /// where I have had to deal with doubled objects,
    /// doubled handlers, duplicate instances, and other
    /// sorts of memory issues.
    /// </summary>
    public class ObjectLifecycleLogger : MonoBehaviour
    {
        /// <summary>
        /// What severity of logging the messages should use.
        /// </summary>
        public enum ReportingSeverity
        {
            Trace, // this is the lighter log set; messages that pass this threshold will be filtered out in many production projects without any notice, thus, "[very] light"
            Info, // low-volume important informative messages, like e.g. where would I report a momentous event, useful when testing integration matters
            Debug,
            Notice,
            Warning,
            Error,
            Critical // this is the heavier log set; messages that pass this threshold may initiate very deliberate actions such as "breaks" or changes on the stack trace, thus, "[very] heavy"
        }

        public ReportingSeverity reportingSeverity = ReportingSeverity.Trace;

        public ObjectLifecycleLogger()
        {
            // The field initializer has already run here, so this message always uses Trace;
            // values set in the inspector are applied by Unity only after construction.
            // Unity forbids reading the name here, so the class name stands in for it.
            CoreLogger.Log(GetSeverity(reportingSeverity), 0, String.Format("object {0}: {1}", GetType().Name, "contructor"));
        }

        /// <summary>
        /// Converts the severity enumeration to its equivalent integer
        /// for the <see cref="CoreLogger"/>.
        /// </summary>
        private static int GetSeverity(ReportingSeverity severity)
        {
            // Levels climb in steps of 100 in enum order, from Trace at 100 to Critical at 700; an
            // unknown value falls back to 100.
            switch (severity)
            {
                case ReportingSeverity.Trace:
                    return CoreLogger.Trace;
                case ReportingSeverity.Info:
                    return CoreLogger.Info;
                case ReportingSeverity.Debug:
                    return CoreLogger.Debug;
                case ReportingSeverity.Notice:
                    return CoreLogger.Notice;
                case ReportingSeverity.Warning:
                    return CoreLogger.Warning;
                case ReportingSeverity.Error:
                    return CoreLogger.Error;
                case ReportingSeverity.Critical:
                    return CoreLogger.Critical;
                default:
                    return CoreLogger.Trace;
            }
        }

        private void Log(string msg)
        {
            // Example: an object named Panel being destroyed logs "object Panel: destroyed".
            CoreLogger.Log(GetSeverity(reportingSeverity), 0, String.Format("object {0}: {1}", name, msg));
        }

        private void Awake()
        {
            Log("awakening");
        }

        private void Start()
        {
            Log("start");
        }

        private void OnDestroy()
        {
            Log("destroyed");
        }
    }
}

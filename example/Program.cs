/*
 * Runs the settings through one full cycle from a console: it subscribes to both switch-change
 * events, loads, prints each value beside the values derived from it, flips the e-mail alert
 * switch and saves. The handlers are attached before Load, so a switch stored as true is announced
 * as a change while loading. The flip announces itself again before Save. Any failure goes to the
 * error log's dialog rather than ending the program with an unhandled exception.
 */
using System;
using System.Diagnostics;
using PrimS.CamMo;

namespace PrimS.Example
{
    /// <summary>
    /// Does a calling program's part: loads the settings, shows them, turns the e-mail alerts
    /// over and saves them back, so the next run shows the saved values.
    /// </summary>
    class Program
    {
        static void Main()
        {
            try
            {
                // Sends trace output to the console, so the log entry written after saving also
                // appears on screen.
                Trace.Listeners.Add(new ConsoleTraceListener());

                var configuration = new Configuration();
                configuration.OnEmailAlertChanged += (sender, e) => Console.WriteLine(string.Format("EmailAlerts changed to {0}", e.Value));
                configuration.OnRecordMotionEventsChanged += (sender, e) => Console.WriteLine(string.Format("RecordMotionEvents changed to {0}", e.Value));

                configuration.Load();
                Console.WriteLine(string.Format("CameraUrl: {0}", configuration.CameraUrl));
                Console.WriteLine(string.Format("Username: {0}", configuration.Username));
                Console.WriteLine(string.Format("SavePath: {0}", configuration.SavePath));
                Console.WriteLine(string.Format("AlertPercentage: {0} (AlarmLevel {1})", configuration.AlertPercentage, configuration.AlarmLevel));
                Console.WriteLine(string.Format("Threshold: {0}", configuration.Threshold));
                Console.WriteLine(string.Format("RecordedFileLength: {0} minutes ({1} ms)", configuration.RecordedFileLength, configuration.RecordedFileLengthMilliseconds));
                Console.WriteLine(string.Format("RetentionDays: {0}", configuration.RetentionDays));
                Console.WriteLine(string.Format("EmailAlerts: {0}, RecordMotionEvents: {1}", configuration.EmailAlerts, configuration.RecordMotionEvents));
                Console.WriteLine(string.Format("Alerts from {0} to {1} through {2} (authenticated: {3})", configuration.SendAlertFrom, configuration.SendAlertTo, configuration.SmtpServer, configuration.SmtpIsAuthenticated));

                // Flipping the switch fires OnEmailAlertChanged at once with the new value, and
                // saving it makes each run alternate the stored setting.
                configuration.EmailAlerts = !configuration.EmailAlerts;
                configuration.Save();
                ErrorLog.ExtraLogEntry("PrimS.Example", "Program", "Main", "Settings saved");
            }
            catch (Exception ex)
            {
                // Passing true shows a Yes/No dialog asking whether to continue. Its answer is
                // dropped, since Main ends here either way.
                ErrorLog.ErrorContinue(ex, true);
            }
        }
    }
}

/*
 * Exercises the error log's record conversion, its message-box prompts and its trace output.
 * DialogAnswer arms a Windows Forms timer before each blocking ErrorContinue call. The modal box
 * pumps messages, so the timer fires inside it, records the title, text and buttons, and clicks
 * the chosen answer. That click unblocks the call, so the test can assert on both the return value
 * and what was shown. A separate application domain covers the case where no dialog can appear,
 * and a string-backed trace listener captures the silent log lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PrimS.Tests
{
    public class ErrorLogTests
    {
        /// <summary>
        /// Answers the next dialog on this thread by clicking the named button, and keeps what it showed.
        /// </summary>
        class DialogAnswer
        {
            public string Title;
            public string Text;
            /// <summary>
            /// Button captions in the order the form lists its controls, which is the order the
            /// assertions compare.
            /// </summary>
            public List<string> Buttons = new List<string>();

            public DialogAnswer(string button)
            {
                // A Windows Forms timer ticks on this thread's message loop, which the modal
                // message box runs. The handler can therefore act while ErrorContinue is blocked.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    // Ticks that come before the box opens find no form and wait for the next
                    // tick, 100 ms later.
                    if (Application.OpenForms.Count == 0)
                        return;
                    // Stopping first makes each timer answer exactly one dialog, so a second
                    // DialogAnswer can be armed for the next call.
                    timer.Stop();
                    // The message box is taken to be the only open form.
                    Form form = Application.OpenForms[0];
                    Title = form.Text;
                    // Mono's message box keeps its text in this field and paints it itself.
                    Text = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    Button answer = null;
                    foreach (Control control in form.Controls)
                    {
                        Buttons.Add(control.Text);
                        if (control.Text == button)
                            answer = (Button)control;
                    }
                    // Clicking closes the box with that button's result, which ErrorContinue then
                    // turns into its return value.
                    answer.PerformClick();
                };
                timer.Start();
            }
        }

        /// <summary>
        /// Throwing and catching gives the exception a stack trace and a source, which ConvEx
        /// copies.
        /// </summary>
        static Exception Thrown(string message)
        {
            try
            {
                throw new InvalidOperationException(message);
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        [Fact]
        public void ConvExFillsTheRecordFromTheException()
        {
            Exception ex = Thrown("broken");

            ErrorLog.ErrorType errorType = ErrorLog.ConvEx(ex, "App", "Object", "Proc");

            Assert.Equal("App", errorType.CallingApplication);
            Assert.Equal("Object", errorType.CallingObject);
            Assert.Equal("Proc", errorType.Procedure);
            Assert.Equal("broken", errorType.Description);
            Assert.Equal(ex.Source, errorType.Source);
            Assert.Equal(ex.StackTrace, errorType.StackTrace);
            // Number, HelpContext and HelpFile have no counterpart in the exception, so they come
            // out as 0, 0 and empty.
            Assert.Equal(0, errorType.Number);
            Assert.Equal(0, errorType.HelpContext);
            Assert.Equal("", errorType.HelpFile);
        }

        [Fact]
        public void ErrorContinueWithContinueAllowedReturnsTheAnswer()
        {
            // Each answer is armed just before its call, because the timer stops after one dialog.
            var yes = new DialogAnswer("Yes");
            Assert.True(ErrorLog.ErrorContinue(Thrown("broken"), true));
            var no = new DialogAnswer("No");
            Assert.False(ErrorLog.ErrorContinue(Thrown("broken"), true));

            // When only the exception is given, the caller supplies the names. The title shows
            // Tests.ErrorLogTests rather than the full class name, and the procedure is this
            // test's name.
            Assert.Equal("Error in Tests.ErrorLogTests", yes.Title);
            Assert.Equal(new[] { "Yes", "No" }, yes.Buttons);
            Assert.Equal(string.Format("Error occurred in ErrorContinueWithContinueAllowedReturnsTheAnswer{0}{0}broken{0}{0}Do you want to attempt to continue?", Environment.NewLine), yes.Text);
            Assert.Equal(new[] { "Yes", "No" }, no.Buttons);
        }

        /// <summary>
        /// Deriving from MarshalByRefObject makes the instance created in the other domain
        /// reachable through a proxy, so the call runs there.
        /// </summary>
        public class NoDisplay : MarshalByRefObject
        {
            public bool ErrorContinue()
            {
                // The result is false because no box can be shown for anyone to answer.
                return ErrorLog.ErrorContinue(ErrorLog.ConvEx(Thrown("broken"), "App", "Object", "Proc"), true);
            }
        }

        [Fact]
        public void ErrorContinueDoesNotContinueWhenTheDialogCannotShow()
        {
            // A new application domain starts Windows Forms afresh, on a display that isn't there.
            string display = Environment.GetEnvironmentVariable("DISPLAY");
            Environment.SetEnvironmentVariable("DISPLAY", ":12345");
            try
            {
                // Passing the current setup information lets the new domain find this test
                // assembly.
                AppDomain domain = AppDomain.CreateDomain("NoDisplay", null, AppDomain.CurrentDomain.SetupInformation);
                var noDisplay = (NoDisplay)domain.CreateInstanceAndUnwrap(typeof(NoDisplay).Assembly.FullName, typeof(NoDisplay).FullName);
                Assert.False(noDisplay.ErrorContinue());
            }
            finally
            {
                // DISPLAY is process-wide, so it is restored even if the assertion fails.
                // Otherwise the dialog tests would also meet the missing display.
                Environment.SetEnvironmentVariable("DISPLAY", display);
            }
        }

        [Fact]
        public void ErrorContinueWithoutAFlagShowsOkOnly()
        {
            var errorType = ErrorLog.ConvEx(Thrown("broken"), "App", "Object", "Proc");
            var zero = new DialogAnswer("OK");
            // Without the continue flag, only OK is offered and the result is false.
            Assert.False(ErrorLog.ErrorContinue(errorType));
            // A non-zero Number is put before the description as "42:". Zero leaves the
            // description alone.
            errorType.Number = 42;
            var numbered = new DialogAnswer("OK");
            Assert.False(ErrorLog.ErrorContinue(errorType));

            // Here the title and the procedure come from the record's CallingObject and Procedure,
            // not from the calling method.
            Assert.Equal("Error in Object", zero.Title);
            Assert.Equal(new[] { "OK" }, zero.Buttons);
            Assert.Equal(string.Format("Error occurred in Proc{0}{0}broken", Environment.NewLine), zero.Text);
            Assert.Equal(string.Format("Error occurred in Proc{0}{0}42:broken", Environment.NewLine), numbered.Text);
        }

        [Fact]
        public void ErrorLogSilentAndExtraLogEntryWriteToTheTrace()
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            // ErrorLogSilent shows no dialog, so nothing has to answer here. The listener is
            // removed before the assertions so that no other trace output mixes in.
            Trace.Listeners.Add(listener);
            ErrorLog.ErrorLogSilent(Thrown("broken"));
            bool written = ErrorLog.ExtraLogEntry("App", "Object", "Proc", "saved");
            Trace.Listeners.Remove(listener);
            listener.Flush();

            Assert.True(written);
            // The silent entry is prefixed with the calling method's full name, and the extra
            // entry with its three given names joined by dots.
            Assert.Equal(string.Format("PrimS.Tests.ErrorLogTests.ErrorLogSilentAndExtraLogEntryWriteToTheTrace: broken{0}App.Object.Proc: saved{0}", Environment.NewLine), writer.ToString());
        }
    }
}

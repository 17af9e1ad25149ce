/*
 * Turns exceptions into ErrorType records and either shows them in a Windows Forms message box or
 * writes them to the Trace listeners. The Exception overloads of ErrorContinue, and
 * ErrorLogSilent, find the method that called them from the stack and split its type's full name
 * at the first dot into an application name and an object name. ErrorContinue then passes these
 * through ConvEx into the ErrorType overloads, and every dialog ends in ErrorContinue(ErrorType,
 * bool). That method returns true only when the user answers Yes to the continue prompt. The only
 * shared state is a cached user name.
 */
using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows.Forms;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace PrimS
{
	public class ErrorLog
	{
		#region Local Subs and Functions
		private const string MeName = "pErr";
		
		
		/// <summary>
		/// Holds one error's context; when ConvEx fills it, the help and number fields stay zero or
		/// empty.
		/// </summary>
		public struct ErrorType
		{
			public string CallingApplication;
			public string CallingObject;
			public string Procedure;
			public string Description;
			public Int64 HelpContext;
			public string HelpFile;
			public Int64 LastDllError;
			public Int64 Number;
			public string Source;
			public string StackTrace;
		}
		/// <summary>
		/// Copies the message, source and stack trace from the exception along with the given
		/// names, and sets Number to zero, so dialogs built from it never show the numbered form.
		/// </summary>
		public static ErrorType ConvEx(Exception ex, string application, string callingObject, string procedure)
		{
			var eType = new ErrorType();
			try
			{
				eType.CallingApplication = application;
				eType.Description = ex.Message;
				eType.HelpContext = 0;
				eType.HelpFile = "";
				eType.LastDllError = 0;
				eType.Number = 0;
				eType.CallingObject = callingObject;
				eType.Procedure = procedure;
				eType.Source = ex.Source;
				eType.StackTrace = ex.StackTrace;
				return eType;
			}
			catch (Exception exception)
			{
				ErrorContinue(ConvEx(exception, MeName, MeName, "ConvEx"));
				return eType;
			}
		}

		public static bool ErrorContinue(Exception ex)
		{
			var st = new StackTrace();
			// Frame 0 is this method, so frame 1 is the method that called it, and that frame
			// supplies the procedure name.
			string procName = st.GetFrame(1).GetMethod().Name;
			string typeName = st.GetFrame(1).GetMethod().ReflectedType.FullName;
			// Example: "PrimS.Forms.Main" has its first dot at index 5, which gives application
			// "PrimS" and calling object "Forms.Main" from Substring(6, 10).
			string application = typeName.Substring(0, typeName.IndexOf("."));
			string callingObject = typeName.Substring(typeName.IndexOf(".") + 1, typeName.Length - (typeName.IndexOf(".") + 1));
			return ErrorContinue(ConvEx(ex, application, callingObject, procName));
		}

		public static bool ErrorContinue(Exception ex, bool allowContinue)
		{
			var st = new StackTrace();
			string procName = st.GetFrame(1).GetMethod().Name;
			string typeName = st.GetFrame(1).GetMethod().ReflectedType.FullName;
			string application = typeName.Substring(0, typeName.IndexOf("."));
			string callingObject = typeName.Substring(typeName.IndexOf(".") + 1, typeName.Length - (typeName.IndexOf(".") + 1));
			return ErrorContinue(ConvEx(ex, application, callingObject, procName), allowContinue);
		}

		/// <summary>
		/// Uses the OK-only dialog and always returns false.
		/// </summary>
		public static bool ErrorContinue(ErrorType errorType)
		{
			return ErrorContinue(errorType, false);
		}

		/// <summary>
		/// Writes the error to the trace listeners without a dialog, named like ErrorContinue(Exception).
		/// </summary>
		public static void ErrorLogSilent(Exception ex)
		{
			var st = new StackTrace();
			string procName = st.GetFrame(1).GetMethod().Name;
			string typeName = st.GetFrame(1).GetMethod().ReflectedType.FullName;
			string application = typeName.Substring(0, typeName.IndexOf("."));
			string callingObject = typeName.Substring(typeName.IndexOf(".") + 1, typeName.Length - (typeName.IndexOf(".") + 1));
			ExtraLogEntry(application, callingObject, procName, ex.Message);
		}

		/// <summary>
		/// Full Error
		/// </summary>
		public static bool ErrorContinue(ErrorType errorType, bool allowContinue)
		{
			string message;

			// The debugger breaks only for errors the user may continue from, and before the
			// dialog appears.
			if (Debugger.IsAttached && allowContinue)
			{
				Debugger.Break();
			}

			try
			{
				//' Create the desciption
				

				message = string.Format("Error occurred in {0}{1}{2}",
					errorType.Procedure, Environment.NewLine, Environment.NewLine);
				// Example: for procedure "Save" and description "Disk full", Number 0 gives "Error
				// occurred in Save", two newlines, then "Disk full"; Number 5 gives "5:Disk full"
				// after the same header.
				if (errorType.Number == 0)
				{
					message = string.Format("{0}{1}", message, errorType.Description);
				}
				else
				{
					message = string.Format("{0}{1}:{2}", message, errorType.Number, errorType.Description);
				}


				//' It's now up to the calling object whether or not
				//' they will be allowing a button dialogue to
				//' continue, or just an exit button if this was
				//' called from the framework
				if (allowContinue)
				{
					message = string.Format("{0}{1}{2}Do you want to attempt to continue?", message,
						Environment.NewLine, Environment.NewLine);

					// The second button (No) is the default, so pressing Enter declines to
					// continue.
					if (MessageBox.Show(message, string.Format("Error in {0}", errorType.CallingObject),
						MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) ==
						DialogResult.Yes)
					{
						return true;
					}
					return false;
				}


				// On this path the user can only acknowledge the error, so the caller is told not
				// to continue.
				MessageBox.Show(message, string.Format("Error in {0}", errorType.CallingObject),
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			catch (Exception ex)
			{

				try
				{

					if (GetUser() == "SampleUser")
					{
						MessageBox.Show(string.Format("Error in pErr{0}{1}", Environment.NewLine, ex.Message));
					}
					// If building or showing the dialog failed, the user allowed nothing, so the
					// caller is told not to continue. The inner message appears only for one fixed
					// account name.
					return false;
				}
				catch
				{
					return false;

				}
			}

		}

		/// <summary>
		/// Both overloads write a single Trace line and return true whatever happens.
		/// </summary>
		public static bool ExtraLogEntry(string logDescription)
		{
			Trace.WriteLine(logDescription);
			return true;
		}

		public static bool ExtraLogEntry(string callingApplication, string callingObject, string callingProc, string logDescription)
		{
			// Example: "PrimS", "Forms.Main", "Save" and "Disk full" produce
			// "PrimS.Forms.Main.Save: Disk full".
			Trace.WriteLine(string.Format("{0}.{1}.{2}: {3}", callingApplication, callingObject, callingProc, logDescription));
			return true;
		}

		#endregion

		private static string userName = "";
		/// <summary>
		/// Reads the Windows identity name on the first call and returns the stored value
		/// afterwards.
		/// </summary>
		private static string GetUser()
		{
			if (userName == "")
			{
				userName = WindowsIdentity.GetCurrent().Name;
			}
			return userName;
		}
		
		
	#region PUBLIC DECLRATIONS
		public bool AdministratorMode;
	#endregion
	}
}

/*
 * Starts the application: hooks both unhandled-exception events, demands unrestricted permissions,
 * then runs FormMain on the message loop. Every reported exception goes to ExceptionHandler along
 * with the current DapManager value.
 */
namespace LocationBuilder
{
	using System;
	using System.Security;
	using System.Security.Permissions;
	using System.Threading;
	using System.Windows.Forms;

	using IPDect.CommonLibrary;

	/// <summary>
	/// Основной класс приложения.
	/// </summary>
	static class Program
	{
		static string dapManager = string.Empty;

		internal static string DapManager
		{
			// The getter is private, so only Program reads the value, passing it to
			// ExceptionHandler.
			private get { return Program.dapManager; }
			set { Program.dapManager = value; }
		}

		/// <summary>
		/// Главная точка входа для приложения.
		/// </summary>
		[STAThread]
		static void Main()
		{
			try
			{
				AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
				Application.ThreadException += ApplicationThreadException;

				PermissionSet fullPermissionNecessary =
					new PermissionSet(PermissionState.Unrestricted);
				// Demand throws unless the code has full trust, and the catch below reports that
				// through the same handler.
				fullPermissionNecessary.Demand();

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				Application.Run(new FormMain());
			}
			catch (Exception e)
			{
				ApplicationThreadException(e, new ThreadExceptionEventArgs(e));
			}

		}

		static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Diag.TraceProgramFlow();

			// The application exits only when the handler returns Abort; otherwise the loop keeps
			// running.
			if (ExceptionHandler.ApplicationThreadException(e.Exception, Program.dapManager) ==
					DialogResult.Abort)
			{
				Application.Exit();
			}
		}

		static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			ExceptionHandler.CurrentDomainUnhandledException((Exception)e.ExceptionObject, Program.dapManager);

			Application.Exit();
		}

	}
}

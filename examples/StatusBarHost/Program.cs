using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using BelneVel.KRCPanelProvider;
using BelneVel.KRCStatusBar;
using Microsoft.Win32;

namespace StatusBarHost
{
	/// <summary>
	/// Does the status bar's part: creates the provider, asks it for each panel named on the
	/// command line (a name, followed by its key=value parameters), refreshes the panels on a
	/// timer and prints what each shows, then disposes them.
	/// </summary>
	internal class Program
	{
		private const int Refreshes = 5;

		private static int Main(string[] args)
		{
			// The controller's installation creates this key; on this machine the example does.
			Registry.LocalMachine.CreateSubKey("SOFTWARE\\LANDALIA Roboter GmbH").Close();

			ArrayList names = new ArrayList();
			ArrayList parameters = new ArrayList();
			foreach (string arg in args)
			{
				int equals = arg.IndexOf('=');
				if (equals < 0)
				{
					names.Add(arg);
					parameters.Add(new NameValueCollection());
				}
				else if (parameters.Count > 0)
				{
					((NameValueCollection)parameters[parameters.Count - 1])[arg.Substring(0, equals)] = arg.Substring(equals + 1);
				}
			}

			IPanelContentsProvider provider = new RobotPanelProvider();
			PanelContents[] panels = new PanelContents[names.Count];
			for (int i = 0; i < panels.Length; i++)
			{
				panels[i] = provider.GetPanelContents((string)names[i], (NameValueCollection)parameters[i]);
				if (panels[i] == null)
					Console.WriteLine("{0}: no such panel", names[i]);
			}

			int ticks = 0;
			using (ManualResetEvent done = new ManualResetEvent(false))
			using (Timer timer = new Timer(delegate
				{
					if (ticks == Refreshes)
						return;
					Console.WriteLine("Refresh {0}", ++ticks);
					for (int i = 0; i < panels.Length; i++)
					{
						if (panels[i] == null)
							continue;
						panels[i].Refresh();
						Console.WriteLine("  {0}: text \"{1}\", foreground {2}, background {3}, border {4}, icon {5}",
							names[i], panels[i].Text, ColorName(panels[i].ForegroundColor), ColorName(panels[i].BackgroundColor),
							ColorName(panels[i].BorderColor), panels[i].Icon == null ? "no" : "yes");
					}
					if (ticks == Refreshes)
						done.Set();
				}, null, 500, 500))
			{
				done.WaitOne();
			}

			foreach (PanelContents panel in panels)
			{
				if (panel != null)
					panel.Dispose();
			}
			return 0;
		}

		private static string ColorName(System.Drawing.Color color)
		{
			return color.IsEmpty ? "none" : color.Name;
		}
	}
}

// Stand-in: the status bar host's types (BelneVel.KRCStatusBar). The host creates a provider,
// asks it for panel contents by name and draws each panel's text, colours and icon after calling
// Refresh.
using System;
using System.Collections.Specialized;
using System.Drawing;

namespace BelneVel.KRCStatusBar
{
	public interface IPanelContentsProvider
	{
		/// <summary>
		/// The contents named, or null when the provider has none of that name.
		/// </summary>
		PanelContents GetPanelContents(string contentsName, NameValueCollection parameter);
	}

	/// <summary>
	/// What one panel of the status bar shows.
	/// </summary>
	public abstract class PanelContents : IDisposable
	{
		protected bool disposed = false;

		public string Text;
		public Icon Icon;
		public Color ForegroundColor = Color.Black;
		public Color BackgroundColor = Color.Empty;
		public Color BorderColor = Color.Empty;

		/// <summary>
		/// Called by the host on its timer before it draws the panel.
		/// </summary>
		public abstract void Refresh();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			this.disposed = true;
		}
	}
}

using System;
using System.Collections;

namespace BelneVel.KRCModel
{
	/// <summary>
	/// Base of every model element: knows its parent, answers services that were registered on it
	/// or, failing that, on its parent, and disposes those services with itself.
	/// </summary>
	public abstract class ModelElementImpl : IServiceProvider, IDisposable
	{
		protected ModelElementImpl parent;
		protected bool disposed = false;
		private Hashtable services = new Hashtable();

		protected ModelElementImpl(ModelElementImpl parent)
		{
			this.parent = parent;
		}

		public ModelElementImpl Parent
		{
			get { return this.parent; }
		}

		/// <summary>
		/// The topmost element of the model.
		/// </summary>
		public ModelElementImpl Root
		{
			get
			{
				ModelElementImpl element = this;
				while (element.parent != null)
					element = element.parent;
				return element;
			}
		}

		public virtual object GetService(Type serviceType)
		{
			object service = this.services[serviceType];
			if (service == null && this.parent != null)
				service = this.parent.GetService(serviceType);
			return service;
		}

		protected void AddServiceInternal(Type serviceType, object service)
		{
			this.services[serviceType] = service;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (this.disposed)
				return;

			if (disposing)
			{
				foreach (object service in new ArrayList(this.services.Values))
				{
					IDisposable disposable = service as IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}
				this.services.Clear();
			}
			this.disposed = true;
		}
	}
}

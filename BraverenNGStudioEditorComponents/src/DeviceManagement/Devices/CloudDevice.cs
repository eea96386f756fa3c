/*
 * Defines a virtual cloud device that records whether the internet was online when it was
 * activated, and that lets listeners subscribe to a refresh notification. Activate asks the
 * registered cloud connector for its online state; only when online does it enumerate providers
 * and run the base activation. Refresh only raises the Refreshed event. A small holder type shows
 * a cloud provider by its name.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.ULServices;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
	public class CloudDevice : VirtualDevice
	{
		#region Constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		public CloudDevice(string name, string identifier)
			: base(name, identifier)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get the group of the device.
		/// </summary>
		public override DeviceGroup Group
		{
			get { return DeviceGroup.VirtualDeviceGroup; }
		}

		/// <summary>
		/// Get the type of the device.
		/// </summary>
		public override Api.Import.DeviceManagement.DeviceType Type
		{
			get { return Api.Import.DeviceManagement.DeviceType.Cloud; }
		}

		/// <summary>
		/// Whether the device only contains workable items.
		/// </summary>
		public override bool OnlyItemsWorkable
		{
			get { return false; }
		}

		public bool IsInternetOnline
		{
			get { return this._isInternetOnline; }
		}

		#endregion

		#region Events

		/// <summary>
		/// Backing delegate for Refreshed; the accessors below update it without a lock.
		/// </summary>
		EventHandler _refreshedEvent;
		public event EventHandler Refreshed
		{
			add
			{
				EventHandler oldHandler;
				EventHandler newHandler = this._refreshedEvent;
				do
				{
					oldHandler = newHandler;
					// Lock-free add: combine the handler with the current delegate, then swap the
					// result in only if no other thread changed the field meanwhile. Otherwise
					// retry with the value CompareExchange returned.
					EventHandler combindHandler = (EventHandler)Delegate.Combine(oldHandler, value);
					newHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._refreshedEvent, combindHandler, oldHandler);
				} while (newHandler != oldHandler);
			}
			remove
			{
				EventHandler oldHandler;
				EventHandler newHandler = this._refreshedEvent;
				do
				{
					oldHandler = newHandler;
					// Same retry loop as add, but removing the handler; removing one that was
					// never added leaves the list unchanged.
					EventHandler combinedHandler = (EventHandler)Delegate.Remove(oldHandler, value);
					newHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._refreshedEvent, combinedHandler, oldHandler);
				} while (newHandler != oldHandler);
			}
		}
		#endregion

		#region Function members

		/// <summary>
		/// Refresh the device.
		/// </summary>
		public override void Refresh()
		{
			if (this._refreshedEvent != null)
			{
				this._refreshedEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Activate the device.
		/// </summary>
		public override void Activate()
		{
			IULSCloudConnector cloudConnector = PublicInterface.Get<IULSCloudConnector>();
			// When offline the device returns early, so providers are not enumerated and base
			// activation does not run. IsInternetOnline tells callers which case occurred.
			if (cloudConnector.InternetOnline == false)
			{
				this._isInternetOnline = false;
				return;
			}
			this._isInternetOnline = true;
			this.EnumerateProviders();
			base.Activate();
		}
		#endregion

		#region Private function members

		private void EnumerateProviders()
		{
		}
		#endregion

		private bool _isInternetOnline = false;
	}

	public class CloudPrviderHolder 
	{
		#region Constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		public CloudPrviderHolder(Braveren.ULServices.IULSProvider provider)
		{
			this._provider = provider;
		}
		#endregion

		#region Properties

		public Braveren.ULServices.IULSProvider Provider
		{
			get { return this._provider; }
		}

		#endregion

		#region Function members

		public override string ToString()
		{
			// A holder therefore appears as its provider's name wherever ToString is used for
			// display.
			return this._provider.Name;
		}

		#endregion

		#region Variables

		private Braveren.ULServices.IULSProvider _provider;
		#endregion
	}
}

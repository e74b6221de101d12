/*
 * Wraps one address-book COM contact group for a checkable list. GroupName is read live from the
 * COM object, IsChecked raises PropertyChanged so bound views refresh, and ContactList holds items
 * that callers fill. Dispose, or the finalizer if Dispose is skipped, fully releases the COM group
 * and clears the list. The disposed flag turns later calls into no-ops.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using NAddrBookAccessLib;


namespace DeviceSync.PimSync
{
	public class ContactGroup : INotifyPropertyChanged, IDisposable
	{
		public ContactGroup(INContactGroup group)
		{
			this.group = group;
		}

		Collection<INContactItem> contactLists = new Collection<INContactItem>();
		public Collection<INContactItem> ContactList {get{return contactLists;}}

		public string GroupName {get{return group.DisplayName;}}

		private bool isChecked;
		public bool IsChecked
		{
			get { return isChecked; }
			set
			{
				isChecked = value;
				OnPropertyChanged("IsChecked");
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		#endregion

		#region implement IDisposable
		bool disposed = false;
		INContactGroup group;
		~ContactGroup()
		{
			Dispose(false);
		}

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (group != null)
				{
					if (Marshal.IsComObject(group))
					{
						// FinalReleaseComObject drops every reference count on the runtime wrapper
						// at once, not just one.
						Marshal.FinalReleaseComObject(group);
					}
				}
				contactLists.Clear();
				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SystemTray.HelperClasses
{
	/// <summary>
	/// Raises a Reset on the collection whenever any item raises PropertyChanged, so bound views
	/// refresh when an item is edited.
	/// </summary>
	public sealed class SolrifenObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
	{
		#region Constructors

		public SolrifenObservableCollection()
		{
			CollectionChanged += OnSolrifenCollectionChanged;
		}

		public SolrifenObservableCollection(IEnumerable<T> pItems) : this()
		{
			foreach (var item in pItems)
			{
				this.Add(item);
			}
		}

		#endregion

		private void OnSolrifenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// A Replace lets go of the old items, then takes on the new ones as an Add does.
			if (e.Action == NotifyCollectionChangedAction.Replace)
			{
				foreach (INotifyPropertyChanged item in e.OldItems)
				{
					item.PropertyChanged -= ItemPropertyChanged;
				}
			}

			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
			{
				//starting listening to newly added item's property changed event, and pumping as the list's reset event
				foreach (INotifyPropertyChanged item in e.NewItems)
				{
					item.PropertyChanged += ItemPropertyChanged;
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (INotifyPropertyChanged item in e.OldItems)
				{
					item.PropertyChanged -= ItemPropertyChanged;
				}
			}
		}

		/// <summary>
		/// Clear raises a Reset that names no items, so the items are let go here.
		/// </summary>
		protected override void ClearItems()
		{
			foreach (INotifyPropertyChanged item in this)
			{
				item.PropertyChanged -= ItemPropertyChanged;
			}
			base.ClearItems();
		}

		private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Every item change becomes a full Reset, so views rebuild all rows.
			var resetArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
			OnCollectionChanged(resetArgs);
		}
	}
}

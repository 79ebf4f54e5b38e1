/*
 * Observable collection that can silence change notifications during a batch: StartUpdate
 * suppresses OnCollectionChanged, and EndUpdate re-enables it and raises a single Reset event so
 * bound views reload the whole list.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace CyriLia.Framework.Utilities
{
	public class CustomObservableCollection<T> : ObservableCollection<T>
	{
		private bool ignoreChanges;

		public void StartUpdate()
		{
			this.ignoreChanges = true;
		}

		public void EndUpdate()
		{
			this.ignoreChanges = false;
			var eventArg = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
			this.OnCollectionChanged(eventArg);
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Only collection events are suppressed; the Count and indexer PropertyChanged events
			// still fire.
			if (this.ignoreChanges)
			{
				return;
			}
			base.OnCollectionChanged(e);
		}
	}
}

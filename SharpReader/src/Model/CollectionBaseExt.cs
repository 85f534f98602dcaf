/*
 * Extends CollectionBase with two virtual hooks that fire whenever an item enters or leaves the
 * list, including through replacement and Clear. A replaced value is announced as added before the
 * set and as removed after it. Items added straight to InnerList bypass the hooks, and
 * CopyAndInsert relies on this so only the inserted object is announced.
 */
using System;
using System.Collections;

namespace SharpReader.Model {
	/// <summary>
	/// Collection base that notifies derived classes when objects are added or removed
	/// </summary>
	public class CollectionBaseExt : CollectionBase, ICloneable {
		public CollectionBaseExt() {}

		/// <summary>
		/// OnInsert runs before the item is stored, so OnObjectAdded sees a list that does not yet
		/// contain it.
		/// </summary>
		protected override void OnInsert(int index, object value) {
			base.OnInsert(index, value);
			OnObjectAdded(value);
		}

		protected override void OnSet(int index, object oldValue, object newValue) {
			base.OnSet(index, oldValue, newValue);
			OnObjectAdded(newValue);
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue) {
			base.OnSetComplete(index, oldValue, newValue);
			OnObjectRemoved(oldValue);
		}

		protected override void OnRemoveComplete(int index, object value) {
			base.OnRemoveComplete(index, value);
			OnObjectRemoved(value);
		}

		/// <summary>
		/// Runs before the list is emptied, so InnerList still holds every item being removed.
		/// </summary>
		protected override void OnClear() {
			base.OnClear();
			// Process each item being cleared ...
			foreach (object obj in InnerList)
				OnObjectRemoved(obj);
		}

		protected virtual void OnObjectAdded(object obj) {
		}

		protected virtual void OnObjectRemoved(object obj) {
		}

		public object SyncRoot {
			get { return InnerList.SyncRoot; }
		}

		/// <summary>
		/// Appends this collection's items to col with obj placed at index. Only obj goes through
		/// col.List and raises col's hooks. For example, items [a,b,c] with index 2 give
		/// [a,b,obj,c] on an empty col.
		/// </summary>
		protected void CopyAndInsert(CollectionBaseExt col, int index, object obj) {
			if (index == 0) {
				col.List.Add(obj);
				col.InnerList.AddRange(InnerList);
			} else if (index == InnerList.Count) {
				col.InnerList.AddRange(InnerList);
				col.List.Add(obj);
			} else {
				col.InnerList.AddRange(InnerList.GetRange(0, index));
				col.List.Add(obj);
				col.InnerList.AddRange(InnerList.GetRange(index, InnerList.Count-index));
			}
		}

		#region ICloneable implementation

		public object Clone() {
			return null;
		}

		#endregion
	}
}

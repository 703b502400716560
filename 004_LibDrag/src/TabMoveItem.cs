/*
 * Keeps the MoveItem entries for a tab drag and looks them up by current index, original index or
 * source control. Each lookup scans the list in order and returns the first match, or null if none
 * matches. FindAllMoveItems collects the entries whose current index lies between two positions.
 * All members share one backing list, which the Items setter can replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Drag;
using System.Windows.Controls;
using System.Windows;

namespace Lib.Drag
{
    public class TabMoveItem<TSourceObject, TDataContext> where TSourceObject : ContentControl
    {
		/// <summary>
		/// Lookups match on each item's own index fields rather than its place in this list, so
		/// when two entries share an index, the earlier one wins.
		/// </summary>
		private List<MoveItem<TSourceObject, TDataContext>> _items = new List<MoveItem<TSourceObject, TDataContext>>();

		public List<MoveItem<TSourceObject, TDataContext>> Items
		{
			get { return _items; }
			set { _items = value; }
		}

		/// <summary>
		/// Runs the same search as FindByIndex and returns null when no entry has that index.
		/// </summary>
		public MoveItem<TSourceObject, TDataContext> this[int moveItemIndex]
		{
			get
			{
				foreach (MoveItem<TSourceObject, TDataContext> item in Items)
				{
					if (item.Index == moveItemIndex) return item;
				}
				return null;
			}
		}

		public MoveItem<TSourceObject, TDataContext> this[TSourceObject sourceObject]
		{	
			get
			{
				foreach (MoveItem<TSourceObject,TDataContext> item in Items)
				{
					// With a generic type parameter, == compares references, so only the exact
					// control instance matches.
					if (item.SourceObject == sourceObject) return item;
				}
				return null;
			}
		}

		public List<MoveItem<TSourceObject, TDataContext>> FindAllMoveItems(int fromIndex, int toIndex)
		{
			int startIndex, endIndex;
			// The range is inclusive and works in either direction: fromIndex 5 and toIndex 2
			// yield the items with Index 2 through 5.
			if (fromIndex < toIndex)
			{
				startIndex = fromIndex;
				endIndex = toIndex;
			}
			else
			{
				startIndex = toIndex;
				endIndex = fromIndex;
			}

			List<MoveItem<TSourceObject,TDataContext>> itemsInBetween = new List<MoveItem<TSourceObject,TDataContext>>();
			foreach(MoveItem<TSourceObject,TDataContext> item in _items)
			{
				if (item.Index >= startIndex && item.Index <= endIndex) itemsInBetween.Add(item);
			}
			return itemsInBetween;
		}

        public MoveItem<TSourceObject, TDataContext> FindByOriginalIndex(int moveItemOriginalIndex)
        {
			foreach (MoveItem<TSourceObject, TDataContext> item in Items)
			{
				if (item.OriginalIndex == moveItemOriginalIndex) return item;
			}
			return null;
        }

		public MoveItem<TSourceObject, TDataContext> FindByIndex(int index)
		{
			foreach (MoveItem<TSourceObject, TDataContext> item in Items)
			{
				if (item.Index == index) return item;
			}
			return null;
		}

		public void RemoveItem(MoveItem<TSourceObject,TDataContext> item)
		{
			_items.Remove(item);
		}

		public void MoveResetWithoutAnimation()
		{
			//Reset the position of each item
			foreach (MoveItem<TSourceObject, TDataContext> item in Items)
			{
				// Hands the reset to each entry in list order.
				item.MoveResetWithoutAnimation();
			}
		}
    }
}

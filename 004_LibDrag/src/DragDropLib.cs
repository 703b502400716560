/*
 * Keeps one drag manager per source element, and one drop manager per target element and
 * drop-event mode. Registering the same element again adds providers or consumers to the manager
 * it already has. Each lookup first clears dead entries from its weak list, then matches by
 * element reference. Unregistering removes the given providers or consumers but leaves the manager
 * in its list. Every public method is synchronized, so calls from different threads run one at a
 * time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Lib.Base;

#pragma warning disable 1591

namespace Lib.Drag
{
	/// <summary>
	/// 注册源和接收元素
	/// </summary>
	public static class DragDropLib
	{
		private static readonly WeakList<DropManager> _dropManagers = new WeakList<DropManager>();
		private static readonly WeakList<DragManager> _dragManagers = new WeakList<DragManager>();





		[MethodImpl(MethodImplOptions.Synchronized)]
		public static DragManager Reg(FrameworkElement dragSource, Window rootWindow = null,
		   params IDataProvider[] dataProviders)
		{
			// Null providers are dropped first. An empty or all-null array still returns the
			// existing or newly created manager.
			var providers = dataProviders.Where(provider => provider != null).ToList();

			// A later Reg for the same source reuses this manager, so only the first call's
			// rootWindow is used.
			var dragManager = GetAliveDragManager(dragSource);

			if (dragManager == null)
			{
				var newMgr = new DragManager(dragSource, rootWindow);
				_dragManagers.Add(newMgr);
				dragManager = newMgr;
			}

			providers.ForEach(dragManager.AddDataProvider);
			return dragManager;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static DropManager Reg(FrameworkElement dropTarget, params IDataConsumer[] dragConsumers)
		{
			// Plain registration uses the non-preview drop event. Preview and non-preview
			// registrations on one element produce two separate managers.
			return Reg(dropTarget, false, dragConsumers);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static DropManager RegScoll<T>(FrameworkElement dropTarget, params ScrollDataConsumer<T>[] dragConsumers)
			where T : class
		{
			// Scroll consumers are registered for the preview drop event.
			return Reg(dropTarget, true, dragConsumers);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static DropManager Reg(FrameworkElement dropTarget, bool isPreviewDropEvent, 
			params IDataConsumer[] dragConsumers)
		{
			var list = dragConsumers.Where(dragDropConsumer => dragDropConsumer != null).ToList();

			var dropManager = GetAliveDropManager(dropTarget, isPreviewDropEvent);
			if (dropManager == null)
			{
				var newMgr = new DropManager(dropTarget, isPreviewDropEvent);
				_dropManagers.Add(newMgr);
				dropManager = newMgr;
			}

			list.ForEach(dropManager.AddDataConsumer);
			return dropManager;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static DropManager UnReg(FrameworkElement dropTarget, params IDataConsumer[] dragConsumers)
		{
			var list = dragConsumers.Where(dragDropConsumer => dragDropConsumer != null).ToList();

			// The consumers are removed from both the preview and the non-preview manager. The
			// result comes from the second lookup, so it is the non-preview manager, or null when
			// there is none.
			var dm = GetAliveDropManager(dropTarget, true);

			if (dm != null)
				list.ForEach(dm.RemoveConsumer);
			dm = GetAliveDropManager(dropTarget, false);
			if (dm != null)
				list.ForEach(dm.RemoveConsumer);
			return dm;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static DragManager UnReg(FrameworkElement dragSource,
										   params IDataProvider[] dataProviders)
		{
			var list = dataProviders.Where(provider => provider != null).ToList();

			var dm = GetAliveDragManager(dragSource);
			if (dm != null)
				list.ForEach(dm.RemoveDataProvider);
			return dm;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static List<FrameworkElement> GetAliveDragSources()
		{
			var lstReady = new List<FrameworkElement>();
			// Entries that enumerate as null are skipped, and the result is a new list rather than
			// a live view.
			foreach (var i in _dragManagers)
			{
				if (i == null)
					continue;
				lstReady.Add(i.DragSource);
			}
			return lstReady;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static List<FrameworkElement> GetAliveDropTarget()
		{
			var lstReady = new List<FrameworkElement>();
			foreach (var i in _dropManagers)
			{
				if (i == null)
					continue;
				lstReady.Add(i.DropTarget);
			}
			return lstReady;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		private static DropManager GetAliveDropManager(FrameworkElement dropTarget, bool isPreviewDropEvent)
		{
			// Dead entries are cleared before Find, so a match can only come from a manager still
			// in the list.
			_dropManagers.ClearDead();
			return _dropManagers.Find(i => i.DropTarget == dropTarget && i.IsPreviewDropEvent == isPreviewDropEvent);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		private static DragManager GetAliveDragManager(FrameworkElement dragSource)
		{
			_dragManagers.ClearDead();
			return _dragManagers.Find(i => i.DragSource == dragSource);
		}

	}
}

/*
 * Scrolls the drop target while an item is dragged near its edges. Each DragOver compares the
 * pointer with a margin on every side and starts or stops one timer per direction. Each tick
 * raises the matching Scroll event and then, unless a handler cancels, scrolls the ScrollViewer
 * found inside the element. All four timers stop when the drag leaves or the drop is raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

// ReSharper disable StringLiteralTypo

namespace Lib.Drag
{

	public class ScrollDataConsumer<TSourceObject> : DataConsumerBase<TSourceObject>
		 where TSourceObject : class
	{
		/// <summary>
		/// Pixels moved per tick when scrolling by offset rather than by line. With the default 40
		/// ms interval that is 25 ticks, or 375 pixels, per second.
		/// </summary>
		const int SrcollSize = 15;

	  
	   readonly TimeSpan _dtTimeSpan;
	   readonly bool _isScrollLine;
	   readonly int _scrollMargin;

		readonly DispatcherTimer _dtDown = new DispatcherTimer();
	   readonly DispatcherTimer _dtLeft = new DispatcherTimer();
	   readonly DispatcherTimer _dtRight = new DispatcherTimer();
	   readonly DispatcherTimer _dtUp = new DispatcherTimer();
	  
	   public ScrollDataConsumer(int scrollintervalMs = 40, int scrollMargin = 30, bool isScrollLine = false,
	      params string[] dataFormats) : base(dataFormats)	 
	   {
		   // The interval is in milliseconds and all four timers share it.
		   _dtTimeSpan = new TimeSpan(0, 0, 0, 0, scrollintervalMs);
		   _isScrollLine = isScrollLine;
		   _scrollMargin = scrollMargin;
		   _dtUp.Interval = _dtTimeSpan;	  
			_dtUp.Tick += (sender, args) => OnScrollUp(new ScrollEventArgs());
		   _dtDown.Interval = _dtTimeSpan;	  
		   _dtDown.Tick += (sender, args) => OnScrollDown(new ScrollEventArgs());
		   _dtLeft.Interval = _dtTimeSpan;		  
		   _dtLeft.Tick += (sender, args) => OnScrollLeft(new ScrollEventArgs());

          _dtRight.Interval = _dtTimeSpan;			  
		   _dtRight.Tick += (sender, args) => OnScrollRight(new ScrollEventArgs());
      }

	    /// <summary>
	    /// 内容滚动:下
	    /// </summary>
	    public event EventHandler<ScrollEventArgs> ScrollDown;
	    /// <summary>
	    /// 内容滚动:左
	    /// </summary>
	    public event EventHandler<ScrollEventArgs> ScrollLeft;
	    /// <summary>
	    /// 内容滚动:右
	    /// </summary>
	    public event EventHandler<ScrollEventArgs> ScrollRight;
	    /// <summary>
	    /// 内容滚动:上
	    /// </summary>
	    public event EventHandler<ScrollEventArgs> ScrollUp;

	    /// <summary>
	    /// Set in HandelScroll and read by every tick handler. With several elements it is
	    /// whichever one last had a DragOver.
	    /// </summary>
	    private object dtSender;
		public override void DropTarget_DragOver(object sender, DragEventArgs e)
	   {
		   var provider = GetProvider(e);
			// Scrolling and the move effect apply only when GetProvider finds a provider for the
			// drag.
			if (provider != null)
		   {
			   HandelScroll(sender, e);
			   e.Effects = DragDropEffects.Move;  
			}
	   }
	   protected override void OnDragLeave(object sender, DragEventArgs e)
	   {
		   StopDt();
		   base.OnDragLeave(sender, e);
	   }
	   protected override void OnDroped(object sender, ConsumerDropedEventArgs<TSourceObject> e)
	   {
		   StopDt();
			base.OnDroped(sender, e);
	   }

		private void HandelScroll(object sender, DragEventArgs e)
	   {
		   var src = sender as FrameworkElement;
		   if (src == null)
			   return;
		   dtSender = sender;
		   Point p = e.GetPosition(src);

		   // Each edge is tested on its own, so near a corner two timers run together. With margin
		   // 30 and height 200, Y = 10 starts up and stops down, and Y = 180 does the reverse.
		   // Below 60 pixels of height, one point can start both.
		   if (p.Y < _scrollMargin)
			   _dtUp.Start();
			else
			   _dtUp.Stop();
		   if (p.Y > src.ActualHeight - _scrollMargin)
			   _dtDown.Start();
		   else
			   _dtDown.Stop();

		   if (p.X < _scrollMargin)
			   _dtLeft.Start();
		   else
			   _dtLeft.Stop();
		   if (p.X > src.ActualWidth - _scrollMargin)
			   _dtRight.Start();
		   else
			   _dtRight.Stop();
		}

	   private void OnScrollDown(ScrollEventArgs e)
	   {
		   ScrollDown?.Invoke(dtSender, e);
		   // A handler that sets IsCancel skips the built-in scroll for this tick only, and the
		   // timer keeps running.
		   if (e.IsCancel) return;
		   // The ScrollViewer is taken as the first child of the element's first visual child. If
		   // that is not a ScrollViewer, the tick does nothing more.
		   var scroll = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild((DependencyObject) dtSender, 0), 0) as ScrollViewer;
		   if (scroll == null) return;
		   if (_isScrollLine)
			   scroll.LineDown();
		   else
			   scroll.ScrollToVerticalOffset(scroll.VerticalOffset + SrcollSize);
		}
	   private void OnScrollLeft(ScrollEventArgs e)
	   {
		   ScrollLeft?.Invoke(dtSender, e);
		   if (e.IsCancel) return;
		   var scroll = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild((DependencyObject)dtSender, 0), 0) as ScrollViewer;
		   if (scroll == null) return;
		   if (_isScrollLine)
			   scroll.LineLeft();
		   else
			   scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset - SrcollSize);
		}
	   private void OnScrollRight(ScrollEventArgs e)
	   {
		   ScrollRight?.Invoke(dtSender, e);
		   if (e.IsCancel) return;
		   var scroll = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild((DependencyObject)dtSender, 0), 0) as ScrollViewer;
		   if (scroll == null) return;
		   if (_isScrollLine)
			   scroll.LineRight();
		   else
			   scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset + SrcollSize);
		}
	   private void OnScrollUp(ScrollEventArgs e)
	   {
		   ScrollUp?.Invoke(dtSender, e);
		   if (e.IsCancel) return;
		   var scroll = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild((DependencyObject)dtSender, 0), 0) as ScrollViewer;
		   if (scroll == null) return;
		   if (_isScrollLine)
			   scroll.LineUp();
		   else
			   scroll.ScrollToVerticalOffset(scroll.VerticalOffset - SrcollSize);
		}
	   /// <summary>
	   /// Called on leave and on drop so no timer keeps scrolling once the drag is over.
	   /// </summary>
	   private void StopDt()
	   {
		   _dtUp.Stop();
			_dtDown.Stop();
		   _dtLeft.Stop();
		   _dtRight.Stop();
	   }

   }
}

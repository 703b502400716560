/*
 * Accepts dropped plain text under the "Text", "UnicodeText" and "System.String" formats. It shows
 * a move effect over the target and raises the dropped event with the string.
 */
using System;

namespace Lib.Drag
{
	public class PureStringConsumer : DataConsumerBase<string>

	{
		public PureStringConsumer()
			: base("Text", "UnicodeText", "System.String") { }

		public override void DropTarget_DragOver(object sender, System.Windows.DragEventArgs e)
		{
			if (GetData(e) is string text)
			{
				e.Effects = System.Windows.DragDropEffects.Move;
				e.Handled = true;
			}
			OnDragOver(sender, e);
		}
		public override void DropTarget_Drop(object sender, System.Windows.DragEventArgs e)
		{
			// No dropped event is raised when the data is not a string.
			if (GetData(e) is string text)
				OnDroped(sender, new ConsumerDropedEventArgs<string>(text, null, null, e));
		}

	}
}

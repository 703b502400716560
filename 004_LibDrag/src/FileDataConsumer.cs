/*
 * Accepts a dropped array of file paths under the "FileDrop" and "FileNameW" formats. It shows a
 * move effect while dragging and raises the dropped event with the paths.
 */
namespace Lib.Drag
{
	public class FileDataConsumer : DataConsumerBase<string[]>

   {
	   public FileDataConsumer()
		   : base("FileDrop", "FileNameW") { }

	   public override void DropTarget_DragOver(object sender, System.Windows.DragEventArgs e)
	   {
		   // Effects and Handled change only for string-array data, but OnDragOver runs either
		   // way.
		   if (GetData(e) is string[] fileNames)
		   {
				e.Effects = System.Windows.DragDropEffects.Move;
				e.Handled = true;
		   }
		    OnDragOver(sender, e);
   }
	   public override void DropTarget_Drop(object sender, System.Windows.DragEventArgs e)
	   {
			if (GetData(e) is string[] fileNames)
				OnDroped(sender, new ConsumerDropedEventArgs<string[]>(fileNames, null, null, e));
	   }

   }
}

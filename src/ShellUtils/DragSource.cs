using System.Windows.Forms;

namespace ShellUtils
{
	/// <summary>
	/// A drag source allows you to do dragging from your application.
	/// </summary>
	public class DragSource
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public DragSource()
		{
		}

		/// <summary>
		/// Drags the data from the control through OLE until it is dropped or cancelled.
		/// </summary>
		/// <param name="control">The control the drag starts from</param>
		/// <param name="data">The data dragged</param>
		/// <param name="allowedEffects">The effects the drop may have</param>
		/// <returns>The effect of the drop; None when the drag was cancelled</returns>
		public unsafe DragDropEffects DoDragDrop(Control control, DataObjectEx data, DragDropEffects allowedEffects)
		{
			int initialized = Module.OleInitialize(null);
			try
			{
				DropSource* source = Module.DropSourceConstruct((DropSource*) Module.@new(12u), control);
				uint effect = 0;
				Module.DoDragDrop(data.GetDataObject(), (IDropSource*) source, (uint) allowedEffects, &effect);
				Module.DropSourceRelease(source);
				System.GC.KeepAlive(data);
				return (DragDropEffects) effect;
			}
			finally
			{
				if (initialized >= 0)
				{
					Module.OleUninitialize();
				}
			}
		}
	}
}

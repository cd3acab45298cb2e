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
	}
}

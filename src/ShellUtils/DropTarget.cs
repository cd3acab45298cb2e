using System;
using System.Windows.Forms;

namespace ShellUtils
{
	/// <summary>
	/// Provides drag/drop drop target UI support. When using this, don't use
	/// anything else that changes the cursor; otherwise, you'll find that we
	/// wipe it out.
	/// </summary>
	public class DropTarget
	{
		/// <summary>
		/// Null until a helper is created; check before use.
		/// </summary>
		private unsafe IDropTargetHelper * _pDropHelperInternal = null;
		/// <summary>
		/// Zero means no window is registered yet.
		/// </summary>
		private IntPtr _hWnd = IntPtr.Zero;
	}
}

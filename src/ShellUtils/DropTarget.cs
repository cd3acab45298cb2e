using System;
using System.Drawing;
using System.Windows.Forms;

namespace ShellUtils
{
	/// <summary>
	/// Provides drag/drop drop target UI support. When using this, don't use
	/// anything else that changes the cursor; otherwise, you'll find that we
	/// wipe it out.
	/// </summary>
	public class DropTarget : IDisposable
	{
		/// <summary>
		/// Null until a helper is created; check before use.
		/// </summary>
		private unsafe IDropTargetHelper * _pDropHelperInternal = null;
		/// <summary>
		/// Zero means no window is registered yet.
		/// </summary>
		private IntPtr _hWnd = IntPtr.Zero;

		/// <summary>
		/// Slot of the helper's method table, IUnknown's three methods first.
		/// </summary>
		private static unsafe void* Method(IDropTargetHelper* helper, int index)
		{
			return ((void**) (nint) (*(int*) helper))[index];
		}

		/// <summary>
		/// The native data object when the event carries a DataObjectEx, else null.
		/// </summary>
		private static unsafe IDataObject* NativeData(DragEventArgs e)
		{
			DataObjectEx data = e.Data as DataObjectEx;
			return data != null ? data.GetDataObject() : null;
		}

		/// <summary>
		/// Call from the control's DragEnter: registers its window, creates the helper the first time
		/// and hands it the drag.
		/// </summary>
		public unsafe void DragEnter(Control control, DragEventArgs e)
		{
			_hWnd = control.Handle;
			if (_pDropHelperInternal == null)
			{
				Guid classId = Module.CLSID_DragDropHelper;
				Guid interfaceId = Module.IID_IDropTargetHelper;
				IDropTargetHelper* helper;
				if (Module.CoCreateInstance((_GUID*) &classId, null, Module.CLSCTX_INPROC_SERVER, (_GUID*) &interfaceId, (void**) &helper) >= 0)
				{
					_pDropHelperInternal = helper;
				}
			}
			if (_pDropHelperInternal != null)
			{
				Point point = new Point(e.X, e.Y);
				((delegate* unmanaged[Stdcall]<IDropTargetHelper*, IntPtr, IDataObject*, Point*, uint, int>) Method(_pDropHelperInternal, 3))(_pDropHelperInternal, _hWnd, NativeData(e), &point, (uint) e.Effect);
			}
		}

		/// <summary>
		/// Call from the control's DragOver.
		/// </summary>
		public unsafe void DragOver(DragEventArgs e)
		{
			if (_pDropHelperInternal != null)
			{
				Point point = new Point(e.X, e.Y);
				((delegate* unmanaged[Stdcall]<IDropTargetHelper*, Point*, uint, int>) Method(_pDropHelperInternal, 5))(_pDropHelperInternal, &point, (uint) e.Effect);
			}
		}

		/// <summary>
		/// Call from the control's DragLeave.
		/// </summary>
		public unsafe void DragLeave()
		{
			if (_pDropHelperInternal != null)
			{
				((delegate* unmanaged[Stdcall]<IDropTargetHelper*, int>) Method(_pDropHelperInternal, 4))(_pDropHelperInternal);
			}
		}

		/// <summary>
		/// Call from the control's DragDrop.
		/// </summary>
		public unsafe void DragDrop(DragEventArgs e)
		{
			if (_pDropHelperInternal != null)
			{
				Point point = new Point(e.X, e.Y);
				((delegate* unmanaged[Stdcall]<IDropTargetHelper*, IDataObject*, Point*, uint, int>) Method(_pDropHelperInternal, 6))(_pDropHelperInternal, NativeData(e), &point, (uint) e.Effect);
			}
		}

		/// <summary>
		/// Releases the helper once; a second call finds none.
		/// </summary>
		public unsafe void Dispose()
		{
			IDropTargetHelper* helper;
			fixed (IDropTargetHelper** slot = &_pDropHelperInternal)
			{
				helper = (IDropTargetHelper*) Module.InterlockedExchangePointer((void**) slot, null);
			}
			if (helper != null)
			{
				((delegate* unmanaged[Stdcall]<IDropTargetHelper*, uint>) Method(helper, 2))(helper);
			}
		}
	}
}

using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace ShellUtils
{
	/// <summary>
	/// For when you add a global to a DataObject via SetData
	/// </summary>
	public class GlobalDataEventArgs : EventArgs
	{
		private string m_format;
		private IntPtr m_global;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="format">Clipboard format</param>
		/// <param name="global">HGLOBAL</param>
		public GlobalDataEventArgs(string format, IntPtr global)
		{
			m_format = format;
			m_global = global;
		}
		
		/// <summary>
		/// Clipboard format
		/// </summary>
		public string Format
		{
			get {return m_format;}
		}

		/// <summary>
		/// HGLOBAL for the clipboard format
		/// </summary>
		public IntPtr Global
		{
			get {return m_global;}
		}
	}
	public delegate void GlobalDataEventHandler(object sender, GlobalDataEventArgs gdea);
	
	/// <summary>
	/// Extends the Windows.Forms.DataObject
	/// </summary>
	public partial class DataObjectEx : DataObject
	{
		/// <summary>
		/// Stays null until set, so GetDataObject can return null.
		/// </summary>
		private unsafe CDataObject* _pDataObject = null;

		/// <summary>
		/// Raised when SetData has put a format's data in an HGLOBAL for the shell side.
		/// </summary>
		public event GlobalDataEventHandler GlobalDataSet;

		/// <summary>
		/// Constructor: makes the native IDataObject that the cached formats are kept on.
		/// </summary>
		public unsafe DataObjectEx()
		{
			_pDataObject = Module.DataObjectConstruct((CDataObject*) Module.@new(20u));
		}

		/// <summary>
		/// Frees the native IDataObject and every medium it holds.
		/// </summary>
		unsafe ~DataObjectEx()
		{
			if (_pDataObject != null)
			{
				Module.DataObjectDestroy(_pDataObject);
				Module.delete(_pDataObject);
				_pDataObject = null;
			}
		}

		/// <summary>
		/// Copies the data that the base class now holds for the format into an HGLOBAL (a string as
		/// zero-terminated UTF-16, a stream as its bytes) and stores it on the native IDataObject.
		/// Data of other kinds stays in the managed DataObject only.
		/// </summary>
		/// <param name="format">Clipboard format name</param>
		private unsafe void CacheData(string format)
		{
			object data = GetData(format, false);
			IntPtr global;
			if (data is string)
			{
				global = Marshal.StringToHGlobalUni((string) data);
			}
			else if (data is Stream)
			{
				Stream stream = (Stream) data;
				byte[] bytes = new byte[stream.Length];
				stream.Position = 0;
				stream.Read(bytes, 0, bytes.Length);
				global = Marshal.AllocHGlobal(bytes.Length);
				Marshal.Copy(bytes, 0, global, bytes.Length);
			}
			else
			{
				return;
			}

			tagFORMATETC formatEtc;
			byte* field = (byte*) &formatEtc;
			fixed (char* name = format)
			{
				*(ushort*) field = (ushort) Module.RegisterClipboardFormatW((ushort*) name);
			}
			*(int*) (field + 4) = 0;
			*(uint*) (field + 8) = Module.DVASPECT_CONTENT;
			*(int*) (field + 12) = -1;
			*(uint*) (field + 16) = Module.TYMED_HGLOBAL;
			tagSTGMEDIUM medium = new tagSTGMEDIUM();
			medium.tymed = Module.TYMED_HGLOBAL;
			medium.hGlobal = (void*) global;
			Module.DataObjectSetData(_pDataObject, &formatEtc, &medium, 1);
			if (GlobalDataSet != null)
			{
				GlobalDataSet(this, new GlobalDataEventArgs(format, global));
			}
		}

		/// <summary>
		///	<see cref="IDataObject.SetData"/>
		/// </summary>
		/// <param name="format">string</param>
		/// <param name="autoConvert">bool</param>
		/// <param name="data">Object</param>
		public override void SetData(string format, [MarshalAs(UnmanagedType.U1)] bool autoConvert, object data)
		{
			// The base call runs first so the format is already stored when CacheData copies it
			// for the shell side; reversing the order would cache nothing.
			base.SetData (format, autoConvert, data);
			CacheData (format);
		}
		
		/// <summary>
		/// data as a type. For getting shell objects.
		/// </summary>
		/// <param name="format">Type</param>
		/// <param name="data">Object</param>
		public override void SetData(Type format, object data)
		{
			base.SetData(format, data);
			// A Type format is cached under its full type name, matching the name the base class
			// stores it under.
			CacheData(format.ToString());
		}
		
		/// <summary>
		/// Set Data
		/// </summary>
		/// <param name="format">string</param>
		/// <param name="data">Object</param>
		public override void SetData(string format, object data)
		{
			base.SetData(format, data);
			CacheData(format);
		}
		
		/// <summary>
		/// Set Data
		/// </summary>
		/// <param name="data">Object</param>
		public override void SetData(object data)
		{
			base.SetData(data);
			// The format name comes from the runtime type of data, so a null argument throws here
			// before anything is cached.
			CacheData(data.GetType().ToString());
		}

		/// <summary>
		/// Rather than implementing our own IDataObject class, we wrap the default one
		/// </summary>
		/// <returns>An IDataOjbect interface pointer</returns>
		public unsafe IDataObject * GetDataObject()
		{
			// The returned pointer is the wrapped object, not a new one; it stays null until
			// _pDataObject is assigned.
			return (IDataObject*) _pDataObject;
		}
	};
}

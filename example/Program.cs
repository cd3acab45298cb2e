/*
 * Stores a string and a byte stream in a DataObjectEx. Once the form is shown, it calls that
 * object's native side as an unmanaged client would, listing each format and fetching its bytes
 * through raw method-table calls. It then starts a real drag from the label, feeds a DropTarget a
 * scripted enter, over and drop, and closes the form, which ends the message loop.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ShellUtils;

/// <summary>
/// Opens a form with a control, shows what a native caller reads from a DataObjectEx, drags it
/// from the control, feeds a DropTarget the control's drag, and closes.
/// </summary>
static unsafe class Program
{
    /// <summary>
    /// Reads the object's first 32 bits as the address of its method table and returns the function
    /// pointer in slot index.
    /// </summary>
    static void* Method(void* self, int index)
    {
        return ((void**)(nint)(*(int*)self))[index];
    }

    /// <summary>
    /// OLE drag and drop needs a single-threaded apartment.
    /// </summary>
    [STAThread]
    static void Main()
    {
        var form = new Form { Text = "ShellUtils example" };
        var control = new Label { Text = "Drag me", Dock = DockStyle.Fill };
        form.Controls.Add(control);
        form.Shown += (sender, e) =>
        {
            Run(control);
            form.Close();
        };
        Application.Run(form);
    }

    static void Run(Control control)
    {
        string text = "Hello, shell";
        byte[] bytes = { 1, 2, 3, 4 };
        var data = new DataObjectEx();
        data.SetData(DataFormats.UnicodeText, text);
        data.SetData("Bytes", new MemoryStream(bytes));

        // A native caller: EnumFormatEtc, Next and GetData through the method tables.
        IDataObject* native = data.GetDataObject();
        // Slot 8 of the data object is EnumFormatEtc, and direction 1 asks for formats readable
        // with GetData; the enumerator's Next is slot 3 and Release slot 2.
        void* formats;
        ((delegate* unmanaged[Stdcall]<void*, uint, void**, int>)Method(native, 8))(native, 1, &formats);
        // Expected sizes in SetData order: the text as UTF-16 with its terminator, (12 + 1) × 2 =
        // 26 bytes, then the four raw bytes.
        int[] lengths = { (text.Length + 1) * 2, bytes.Length };
        byte* format = stackalloc byte[20];
        void** medium = stackalloc void*[3];
        for (int index = 0; ((delegate* unmanaged[Stdcall]<void*, uint, byte*, uint*, int>)Method(formats, 3))(formats, 1, format, null) == 0; index++)
        {
            ((delegate* unmanaged[Stdcall]<void*, byte*, void**, int>)Method(native, 3))(native, format, medium);
            byte[] content = new byte[lengths[index]];
            // medium[1] is the handle, read directly as memory; this caller owns the copy GetData
            // made and frees it.
            Marshal.Copy((IntPtr)medium[1], content, 0, content.Length);
            Marshal.FreeHGlobal((IntPtr)medium[1]);
            Console.WriteLine("format 0x{0:X4}: {1}", *(ushort*)format, BitConverter.ToString(content));
        }
        ((delegate* unmanaged[Stdcall]<void*, uint>)Method(formats, 2))(formats);

        DragDropEffects effect = new DragSource().DoDragDrop(control, data, DragDropEffects.Copy | DragDropEffects.Move);
        Console.WriteLine("drop effect: " + effect);

        using (var target = new DropTarget())
        {
            target.DragEnter(control, new DragEventArgs(data, 1, 100, 50, DragDropEffects.All, DragDropEffects.Copy));
            target.DragOver(new DragEventArgs(data, 1, 110, 60, DragDropEffects.All, DragDropEffects.Move));
            target.DragDrop(new DragEventArgs(data, 0, 120, 70, DragDropEffects.All, DragDropEffects.Copy));
        }
        GC.KeepAlive(data);
    }
}

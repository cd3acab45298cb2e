/*
 * Feeds DropTarget form drag events and then reads back, from a native helper library, a text
 * record of the last call that reached it. Drag builds the event arguments, and any data that is
 * not an IDataObject becomes null and shows as (nil). The tests run one at a time because all of
 * them read the same last-call record.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ShellUtils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class DropTargetTests
{
    [DllImport("libolehost.so")]
    static extern IntPtr olehost_last_call();

    static string LastCall()
    {
        // The helper returns a pointer to ANSI text describing its latest call.
        return Marshal.PtrToStringAnsi(olehost_last_call());
    }

    static DragEventArgs Drag(object data, int x, int y, DragDropEffects effect)
    {
        // Key state is 1 and all effects are allowed, so only the point and the chosen effect
        // vary.
        return new DragEventArgs(data as System.Windows.Forms.IDataObject, 1, x, y, DragDropEffects.All, effect);
    }

    [Fact]
    public void HelperGetsEachCallWithTheWindowPointsEffectsAndData()
    {
        using (var form = new Form())
        using (var target = new DropTarget())
        {
            var control = new Control();
            form.Controls.Add(control);
            var data = new DataObjectEx();
            // Formatted as lower-case hex so that it matches the pointer text the helper records.
            string native = string.Format("0x{0:x}", (long)data.GetDataObject());

            target.DragEnter(control, Drag(data, 10, 20, DragDropEffects.Copy));
            // DragEnter passes the control's window handle with the point, the effect and the
            // native data pointer.
            Assert.Equal(string.Format("DragEnter, window 0x{0:x}, point (10, 20), effect 1, data {1}", (long)control.Handle, native), LastCall());
            target.DragOver(Drag(data, 11, 21, DragDropEffects.Move));
            Assert.Equal("DragOver, point (11, 21), effect 2", LastCall());
            target.DragDrop(Drag(data, 12, 22, DragDropEffects.Link));
            // Drop passes the data again and then releases it.
            Assert.Equal("Drop, point (12, 22), effect 4, data " + native + ", data released: 1", LastCall());

            target.DragEnter(control, Drag("not a DataObjectEx", 1, 2, DragDropEffects.Copy));
            Assert.EndsWith("data (nil)", LastCall());
            // A second enter comes before DragLeave so that the leave has data to release.
            target.DragEnter(control, Drag(data, 1, 2, DragDropEffects.Copy));
            target.DragLeave();
            Assert.Equal("DragLeave, data released: 1", LastCall());
            // Dispose runs here and again at the end of the using block, and the record shows no
            // references left.
            target.Dispose();
            Assert.Equal("Release, 0 left", LastCall());
        }
    }

    [Fact]
    public void CallsBeforeDragEnterAndASecondDisposeDoNoHarm()
    {
        using (var control = new Control())
        {
            var target = new DropTarget();
            // None of these calls follows a DragEnter, and none of them may throw.
            target.DragOver(Drag(null, 1, 1, DragDropEffects.Copy));
            target.DragLeave();
            target.DragDrop(Drag(null, 1, 1, DragDropEffects.Copy));
            target.Dispose();
            // DragEnter after Dispose, then two more Dispose calls, still leave a release with
            // nothing left as the last record.
            target.DragEnter(control, Drag(null, 1, 1, DragDropEffects.Copy));
            target.Dispose();
            target.Dispose();
            Assert.Equal("Release, 0 left", LastCall());
        }
    }
}

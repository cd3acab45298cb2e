/*
 * Checks DragSource on a real control and calls its continue-drag rule directly with a null
 * source.
 */
using System.IO;
using System.Windows.Forms;
using ShellUtils;
using Xunit;

public unsafe class DragSourceTests
{
    [Fact]
    public void DragFromAControlReturnsTheFirstAllowedEffect()
    {
        var data = new DataObjectEx();
        data.SetData("Text", "dragged");
        data.SetData("Bytes", new MemoryStream(new byte[] { 1, 2, 3 }));
        using (var control = new Control())
        {
            var source = new DragSource();
            // With Copy and Move allowed the result is Copy, and with only Link allowed it is
            // Link.
            Assert.Equal(DragDropEffects.Copy, source.DoDragDrop(control, data, DragDropEffects.Copy | DragDropEffects.Move));
            Assert.Equal(DragDropEffects.Link, source.DoDragDrop(control, data, DragDropEffects.Link));
        }
    }

    [Fact]
    public void EscapeCancelsAReleasedButtonDropsAHeldButtonContinues()
    {
        ShellUtils.DropSource* source = null;
        // The arguments are escape pressed and key state: escape cancels, a released button drops,
        // and a held button with no escape returns 0 to go on.
        Assert.Equal(0x40101, Module.DropSourceQueryContinueDrag(source, 1, 1));
        Assert.Equal(0x40100, Module.DropSourceQueryContinueDrag(source, 0, 0));
        Assert.Equal(0, Module.DropSourceQueryContinueDrag(source, 0, 1));
    }
}

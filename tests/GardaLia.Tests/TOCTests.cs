/*
 * Drives the TOC tree of a shown main form by placing the real cursor and raising its protected
 * handlers through TestData.Raise, then checks that the map followed. NewMain adds three layers,
 * so the TOC lists parcels, roads and towns from top to bottom, the reverse of the map's index
 * order. The tests cover the symbol preview colours, double-click visibility toggles and
 * drag-and-drop reordering. They also cover the plus/minus hit area, the right-click menu, and the
 * public calls that keep the TOC and the map in step.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GardaLia.Tests
{
    public class TOCTests
    {
        // The program's main form, shown, with towns (point, label [NAME]), roads (polyline) and
        // parcels (polygon) added in that order: parcels on top.
        static frmMain NewMain()
        {
            string dir = TestData.NewFolder();
            frmMain main = new frmMain();
            main.Show();
            main.Xr_.Resources.AddImageResource("star", TestData.Image(dir, "star", 12, Color.Red));
            main.Xr_.Layers.AddShapeMapLayer("towns", TestData.Shapefile(dir, "towns", 1, "NAME C 20 0"));
            main.Xr_.Layers.AddShapeMapLayer("roads", TestData.Shapefile(dir, "roads", 3));
            main.Xr_.Layers.AddShapeMapLayer("parcels", TestData.Shapefile(dir, "parcels", 5));
            main.Xr_.Labels.AddLabel("towns", "[NAME]");
            main.toc_.AddLayerItem("towns");
            main.toc_.AddLabelItem("towns", "[NAME]");
            main.toc_.AddLayerItem("roads");
            main.toc_.AddLayerItem("parcels");
            // Lets queued window messages run before the tests read node bounds.
            Application.DoEvents();
            return main;
        }

        static string[] TOCLayers(frmMain main)
        {
            return main.toc_.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        static string[] MapLayersTopFirst(frmMain main)
        {
            // Index Count - 1 is the top layer, so reversing gives the TOC's order: towns, roads
            // and parcels at 0 to 2 read as parcels, roads, towns.
            return Enumerable.Range(0, main.Xr_.Layers.Count).Reverse().Select(i => main.Xr_.Layers.GetLayerName(i)).ToArray();
        }

        // The colour at the middle of the symbol preview box that the TOC draws for the node.
        static Color PreviewCentre(frmMain main, TreeNode node)
        {
            // A bitmap 220 wide and one item high holds a single node row.
            using (Bitmap bmp = new Bitmap(220, main.toc_.ItemHeight))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                TestData.Raise(main.toc_, "OnDrawNode", new DrawTreeNodeEventArgs(g, node, new Rectangle(0, 0, 220, main.toc_.ItemHeight), TreeNodeStates.Default));
                // The sample point is x 44 and y (ItemHeight - 20) / 2 + 8; with an ItemHeight of
                // 24, for example, y is 2 + 8 = 10.
                return bmp.GetPixel(36 + 3 + 5, (main.toc_.ItemHeight - 20) / 2 + 3 + 5);
            }
        }

        [Fact]
        public void DrawsEachLayersSymbolPreviewInItsColours()
        {
            using (frmMain main = NewMain())
            {
                main.Xr_.Layers.GetLayerAsShapeMap("parcels").FillSymbol.Color = 0x0000FF;
                main.Xr_.Layers.GetLayerAsShapeMap("roads").LineSymbol.Color = 0x00FF00;
                main.Xr_.Layers.GetLayerAsShapeMap("roads").LineSymbol.Width = 3;
                main.Xr_.Layers.GetLayerAsShapeMap("towns").FillSymbol.Color = 0xFF0000;
                main.Xr_.Layers.GetLayerAsShapeMap("towns").PointSymbol.Size = 8;

                // The uint colours are read with red in the low byte, as in a Win32 COLORREF:
                // parcels' 0x0000FF previews red at Nodes[0], and towns' 0xFF0000 previews blue at
                // Nodes[2].
                Assert.Equal(Color.Red.ToArgb(), PreviewCentre(main, main.toc_.Nodes[0]).ToArgb());
                Assert.Equal(Color.Lime.ToArgb(), PreviewCentre(main, main.toc_.Nodes[1]).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), PreviewCentre(main, main.toc_.Nodes[2]).ToArgb());

                main.Xr_.Layers.GetLayerAsShapeMap("towns").PointSymbol.SetImage("star", main.Xr_.Resources);
                main.toc_.NotifyNodeImageSymbol("towns");
                // Once the red star image is set and notified, the towns preview shows the image
                // instead of its blue fill.
                Assert.Equal(Color.Red.ToArgb(), PreviewCentre(main, main.toc_.Nodes[2]).ToArgb());
            }
        }

        [Fact]
        public void DoubleClickOnACheckBoxTogglesVisibility()
        {
            using (frmMain main = NewMain())
            {
                TreeNode towns = main.toc_.Nodes[2];
                // OnDoubleClick gets no coordinates, so the cursor is placed first; x 20 on the
                // layer row toggles that layer's visibility.
                Cursor.Position = main.toc_.PointToScreen(new Point(20, towns.Bounds.Top + 8));
                TestData.Raise(main.toc_, "OnDoubleClick", EventArgs.Empty);
                Assert.False(main.Xr_.Layers.GetVisibility("towns").InnerVisible);

                // Label nodes are indented, so x 32 on the label row toggles the label's
                // visibility, and the roads layer must stay untouched.
                Cursor.Position = main.toc_.PointToScreen(new Point(32, towns.Nodes[0].Bounds.Top + 8));
                TestData.Raise(main.toc_, "OnDoubleClick", EventArgs.Empty);
                Assert.False(main.Xr_.Labels.GetLabel("towns", "[NAME]").Visibility.InnerVisible);
                Assert.True(main.Xr_.Layers.GetVisibility("roads").InnerVisible);
            }
        }

        [Fact]
        public void DroppingALayerOnAnotherMovesItAboveThatOne()
        {
            using (frmMain main = NewMain())
            {
                TreeNode towns = main.toc_.Nodes[2];
                // TOC parcels, roads, towns: dropping towns on roads puts it just above roads,
                // giving parcels, towns, roads in both the TOC and the map.
                Drop(main, "towns", main.toc_.Nodes[1]);
                Assert.Equal(new[] { "parcels", "towns", "roads" }, TOCLayers(main));
                Assert.Equal(new[] { "parcels", "towns", "roads" }, MapLayersTopFirst(main));

                // Dropping a layer on its own label node changes nothing.
                Drop(main, "towns", towns.Nodes[0]);
                Assert.Equal(new[] { "parcels", "towns", "roads" }, MapLayersTopFirst(main));

                // Dropping roads on towns' label puts roads above towns: parcels, roads, towns.
                Drop(main, "roads", towns.Nodes[0]);
                Assert.Equal(new[] { "parcels", "roads", "towns" }, TOCLayers(main));
                Assert.Equal(new[] { "parcels", "roads", "towns" }, MapLayersTopFirst(main));
            }
        }

        static void Drop(frmMain main, string layerName, TreeNode target)
        {
            // The cursor is moved to the drop point too, and the same screen coordinates are
            // passed in the event.
            Cursor.Position = main.toc_.PointToScreen(new Point(100, target.Bounds.Top + 8));
            TestData.Raise(main.toc_, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.StringFormat, layerName),
                (int)Keys.Control, Cursor.Position.X, Cursor.Position.Y, DragDropEffects.Move, DragDropEffects.Move));
        }

        [Fact]
        public void OnlyThePlusMinusBoxExpandsAndCollapses()
        {
            using (frmMain main = NewMain())
            {
                TreeNode towns = main.toc_.Nodes[2];
                // After a press at x 100 on the towns row, the TOC refuses the collapse, so towns
                // stays expanded.
                TestData.Raise(main.toc_, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, towns.Bounds.Top + 8, 0));
                towns.Collapse();
                Assert.True(towns.IsExpanded);

                // After a press at x 8, the same Collapse call takes effect.
                TestData.Raise(main.toc_, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 8, towns.Bounds.Top + 8, 0));
                towns.Collapse();
                Assert.False(towns.IsExpanded);
            }
        }

        [Fact]
        public void RightClickOnALayerShowsTheLayerContextMenu()
        {
            using (frmMain main = NewMain())
            {
                TreeNode towns = main.toc_.Nodes[2];
                // A right-click on a label row must not open the layer menu, but one on the layer
                // row must.
                TestData.Raise(main.toc_, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 60, towns.Nodes[0].Bounds.Top + 8, 0));
                Assert.False(main.layerContextMenu_.Visible);

                TestData.Raise(main.toc_, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 60, towns.Bounds.Top + 8, 0));
                Assert.True(main.layerContextMenu_.Visible);
                // Closed here so the menu does not stay open after the test.
                main.layerContextMenu_.Close();
            }
        }

        [Fact]
        public void PublicCallsKeepTheTOCInStepWithTheMap()
        {
            using (frmMain main = NewMain())
            {
                TOC toc = main.toc_;
                Assert.Equal(new[] { "parcels", "roads", "towns" }, TOCLayers(main));
                // Adding a layer that is already listed, or a label for a layer that is not
                // listed, must return false.
                Assert.False(toc.AddLayerItem("towns"));
                Assert.False(toc.AddLabelItem("rivers", "[NAME]"));

                // Selecting a layer node leaves LabelExpressionString null, while selecting a
                // label node sets both the layer and the label.
                toc.SetLayerSelected("roads");
                Assert.Equal("roads", toc.LayerName);
                Assert.Null(toc.LabelExpressionString);
                toc.SelectedNode = toc.Nodes[2].Nodes[0];
                Assert.Equal("towns", toc.LayerName);
                Assert.Equal("[NAME]", toc.LabelExpressionString);

                Assert.True(toc.RemoveLabelItem("towns", "[NAME]"));
                Assert.Empty(toc.Nodes[2].Nodes);

                // A layer is flagged as a reference when an earlier layer has the same connection,
                // so only the second one counts.
                main.Xr_.Layers.AddShapeMapLayer("towns again", main.Xr_.Layers.GetConnectionString("towns"));
                Assert.True(toc.IsReferenceLayer("towns again"));
                Assert.False(toc.IsReferenceLayer("towns"));

                main.Xr_.Layers.RemoveLayer("roads");
                // Clean drops TOC nodes for layers the map no longer has, here roads.
                toc.Clean();
                Assert.Equal(new[] { "parcels", "towns" }, TOCLayers(main));

                // The first removal succeeds and the repeat finds nothing, so it returns false.
                Assert.True(toc.RemoveLayerItem("parcels"));
                Assert.False(toc.RemoveLayerItem("parcels"));
                Assert.Equal(new[] { "towns" }, TOCLayers(main));
            }
        }
    }
}

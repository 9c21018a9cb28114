/*
 * Shows the map control's layers as a two-level tree: top-level nodes are layer names, and their
 * children are label expression strings. Both kinds of node are looked up by name in Xr_ every
 * time they are painted. OnDrawNode sends each row to DrawLayerItem or DrawLabelItem, which paint
 * a connector glyph, a check box, a symbol swatch and the text at fixed pixel offsets.
 * OnDoubleClick hit-tests those same offsets to toggle visibility or open property dialogs. Each
 * node is added with its key equal to its text, so Nodes.Find(name, false) locates it. A Ctrl-drag
 * of a layer node reorders layers in both Xr_ and the tree.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
namespace GardaLia
{
    public class TOC : TreeView
    {
        /// <summary>
        /// All thirteen bitmaps are loaded once in the constructor from resources embedded in this
        /// assembly and reused for every paint.
        /// </summary>
        System.Reflection.Assembly thisAssem_;
        Bitmap imgChecked_;
        Bitmap imgUnchecked_;
        Bitmap imgBack_;
        Bitmap imgMiddle_;
        /// <summary>
        /// The plus, minus and plain variants show a collapsed node with children, an expanded node
        /// with children, and a node with no children. The up, middle and down variants are chosen
        /// by the node's position: first, inner or last.
        /// </summary>
        Bitmap imgPlusMiddle_;
        Bitmap imgMinusMiddle_;
        Bitmap imgNoneMiddle_;
        Bitmap imgMinusDown_;
        Bitmap imgPlusDown_;
        Bitmap imgDown_;
        Bitmap imgMinusUp_;
        Bitmap imgPlusUp_;
        Bitmap imgUp_;

        /// <summary>
        /// Works from either level: for a label row it returns the parent layer's text, so a label
        /// row and its layer row give the same name.
        /// </summary>
        public string LayerName
        {
            get
            {
                TreeNode node = SelectedNode;
                if (node.Parent != null)
                {//Label
                    return node.Parent.Text;
                }
                else
                {//Layer
                    return node.Text;
                }
            }
        }

        /// <summary>
        /// Returns the selected label's text, or null when a layer row is selected, so null tells
        /// the caller a layer is selected.
        /// </summary>
        public string LabelExpressionString
        {
            get
            {
                TreeNode node = SelectedNode;
                if (node.Parent != null)
                {//Label
                    return node.Text;
                }
                else
                {//Layer
                    return null;
                }
            }
        }

        public void Clean()
        {
            // Removing a node inside the indexed loop would shift later indices and leave nCount
            // stale. So each removal breaks out and the scan restarts from index 0, and the loop
            // ends only after a full pass removes nothing. Example: layers A, B, C with B gone
            // from the map; pass one removes B, and pass two finds nothing and stops.
            bool bCleanAgain = true;
            while (bCleanAgain)
            {
                bCleanAgain = false;
                int nCount = Nodes.Count;
                for (int i = 0; i < nCount; i++)
                {
                    TreeNode node = Nodes[i];
                    string LayerName = node.Text;
                    XrMapLib.ShapeMapLayer ML = Xr_.Layers.GetLayerAsShapeMap(LayerName);
                    if (ML == null)
                    {
                        Nodes.Remove(node);
                        bCleanAgain = true;
                        break;
                    }
                }
            }
        }

        public void NotifyNodeImageSymbol(string LayerName)
        {
            // Searches only the top-level nodes (second argument false), so a label with the same
            // text as the layer is never matched.
            TreeNode[] treeNodeArray = Nodes.Find(LayerName, false);
            if (treeNodeArray.Length == 0)
            {//Not Found
                return;
            }
            XrMapLib.ShapeMapLayer ML = Xr_.Layers.GetLayerAsShapeMap(LayerName);
            //Found the TreeNode Representation for this Layer
            TreeNode layerNode = treeNodeArray[0];
            string ImageName = ML.PointSymbol.ImageName;
            // An empty image name clears the Tag, so DrawLayerItem falls back to drawing a filled
            // circle of PointSize.
            if (ImageName.Length == 0)
            {
                layerNode.Tag = null;
                return;
            }
            TOCItemTag oTag = new TOCItemTag();
            XrMapLib.ResourceIterator rIT = Xr_.Resources.GetResource(ImageName);
            // The Bitmap(string) constructor loads from a file name, so the resource's
            // ConnectionString is used as a file path here.
            oTag.Bitmap = new Bitmap(rIT.ConnectionString);
            layerNode.Tag = oTag;
        }
        /// <summary>
        /// Each public delegate field is bound in the constructor to a private wrapper. The wrapper
        /// drops the bool result of AddLayerItem or AddLabelItem so the call fits a void signature.
        /// </summary>
        public delegate void AddLayerItemDelegate(string LayerName);
        public AddLayerItemDelegate AddLayerItemDelegateFunction;

        void addLayerItemDelegateFunction(string LayerName)
        {
            AddLayerItem(LayerName);
        }

        public delegate void AddLabelItemDelegate(string LayerName, string LabelExpressString);
        public AddLabelItemDelegate AddLabelItemDelegateFunction;

        void addLabelItemDelegateFunction(string LayerName, string LabelExpressString)
        {
            AddLabelItem(LayerName, LabelExpressString);
        }



        /// <summary>
        /// Callers are meant to use this, then the add delegates, then EndUpdateDelegateFunction;
        /// painting stays suspended until the matching EndUpdate.
        /// </summary>
        public delegate void BeginUpdateDelegate();
        public BeginUpdateDelegate BeginUpdateDelegateFunction;

        void beginUpdateDelegate()
        {
            // Painting is suspended before the nodes are cleared, so a full rebuild does not
            // repaint once per change.
            this.BeginUpdate();
            Nodes.Clear();
        }



        public delegate void EndUpdateDelegate();
        public EndUpdateDelegate EndUpdateDelegateFunction;

        void endUpdateDelegate()
        {
            this.EndUpdate();
            // On an empty tree the scroll and select step is skipped, because Nodes[0] would
            // throw. Otherwise the view scrolls to the first layer and selects it.
            if (Nodes.Count > 0)
            {
                this.TopNode = Nodes[0];
                this.SelectedNode = this.TopNode;
            }
        }



        ContextMenuStrip contextMenu_;
        AxXrMapLib.AxXr Xr_;
        public TOC(AxXrMapLib.AxXr Xr, ContextMenuStrip contextMenu)
        {
            Xr_ = Xr;
            contextMenu_ = contextMenu;
            AddLayerItemDelegateFunction = addLayerItemDelegateFunction;
            AddLabelItemDelegateFunction = addLabelItemDelegateFunction;
            BeginUpdateDelegateFunction = beginUpdateDelegate;
            EndUpdateDelegateFunction = endUpdateDelegate;
            // The names passed to GetManifestResourceStream take the form namespace.folder.file. A
            // renamed or non-embedded image makes the stream null and the Bitmap constructor
            // throw.
            thisAssem_ = System.Reflection.Assembly.GetExecutingAssembly();
            imgChecked_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.check.png"));
            imgUnchecked_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.uncheck.png"));

            imgBack_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.back.png"));
            imgMiddle_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.middle.png"));
            imgPlusMiddle_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.plus_middle.png"));
            imgMinusMiddle_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.minus_middle.png"));
            imgNoneMiddle_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.none_middle.png"));

            imgMinusDown_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.minus_down.png"));
            imgPlusDown_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.plus_down.png"));
            imgDown_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.down.png"));

            imgMinusUp_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.minus_up.png"));
            imgPlusUp_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.plus_up.png"));
            imgUp_ = new Bitmap(thisAssem_.GetManifestResourceStream("GardaLia.IncludeResource.up.png"));
            // Centering vertically lets both draw methods pass the row's vertical midpoint as Y
            // and get text centered in the row.
            sf_.LineAlignment = StringAlignment.Center;
        }

        /// <summary>
        /// Set by OnMouseDown on every click on a node, and read by OnBeforeExpand and
        /// OnBeforeCollapse. Expanding or collapsing is allowed only after a mouse-down in the
        /// glyph column, and code that calls Expand while it is false is cancelled too.
        /// </summary>
        bool bEnableExpanding_ = true;
        StringFormat sf_ = new StringFormat();
        /// <summary>
        /// Paints a label row from left to right: a connector glyph at x+2 (20 wide), a check box
        /// at x+30 (10+20) and the text at x+49 (10+20+16+3). OnDoubleClick hit-tests the check box
        /// at x=30 and the text from x=50.
        /// </summary>
        void DrawLabelItem(DrawTreeNodeEventArgs e)
        {
            string LabelExpressionString = e.Node.Text;
            // Label text uses the control's font family at size 8, which is smaller than the layer
            // rows, which draw with Font.
            Font labelFont = new Font(Font.FontFamily, 8);
            // Children of the last layer get no connector, because no vertical line continues
            // below the last layer. Children of any other layer get none_middle to carry that line
            // down.
            if (e.Node.Parent != Nodes[Nodes.Count - 1])
            {
                // Centers the 20-pixel glyph in the row: with ItemHeight 24 the top offset is
                // (24-20)/2 = 2.
                e.Graphics.DrawImage(imgNoneMiddle_, e.Bounds.Left + 2, e.Bounds.Top + (ItemHeight - 20) / 2, 20, 20);
            }
            // Walks the parent layer's labels and compares expression strings. If none matches, no
            // check box is drawn, but the text is still drawn.
            XrMapLib.LabelIterator lIT = Xr_.Labels.ResetIterator(e.Node.Parent.Text);
            XrMapLib.Label lbl = null;
            while ((lbl = Xr_.Labels.NextIterator(lIT)) != null)
            {
                if (lbl.ExpressionString.CompareTo(LabelExpressionString) == 0)
                {//Found current node label
                    if (lbl.Visibility.InnerVisible == true)
                    {
                        e.Graphics.DrawImage(imgChecked_, e.Bounds.Left + 10 + 20, e.Bounds.Top + (ItemHeight - 16) / 2, 16, 16);
                    }
                    else
                    {
                        e.Graphics.DrawImage(imgUnchecked_, e.Bounds.Left + 10 + 20, e.Bounds.Top + (ItemHeight - 16) / 2, 16, 16);
                    }
                    break;
                }
            }
            if (e.Node.IsSelected)
            {
                // The measured size makes the highlight cover only the text, not the whole row
                // width.
                SizeF size = e.Graphics.MeasureString(LabelExpressionString, labelFont, new PointF(e.Bounds.Left + 10 + 20 + 16 + 3, e.Bounds.Top + ItemHeight / 2), sf_);
                e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds.Left + 10 + 20 + 16 + 3, e.Bounds.Top + 2, size.Width, size.Height);
                e.Graphics.DrawString(LabelExpressionString, labelFont, SystemBrushes.HighlightText, e.Bounds.Left + 10 + 20 + 16 + 3, e.Bounds.Top + ItemHeight / 2, sf_);
            }
            else
            {
                e.Graphics.DrawString(LabelExpressionString, labelFont, SystemBrushes.GrayText, e.Bounds.Left + 10 + 20 + 16 + 3, e.Bounds.Top + ItemHeight / 2, sf_);
            }
        }

        public bool IsReferenceLayer(string LayerName)
        {
            XrMapLib.ShapeMapLayer ML = Xr_.Layers.GetLayerAsShapeMap(LayerName);
            return ML.IsReference();
        }

        /// <summary>
        /// Paints a layer row: connector glyph at x+2, check box at x+18, symbol swatch at x+36 and
        /// name text at x+76 (18+16+2+16+2+16+6). OnDoubleClick's hit rectangles use x=18 and x=36
        /// to match.
        /// </summary>
        void DrawLayerItem(DrawTreeNodeEventArgs e)
        {
            // Skips drawing while the control is hidden.
            if (Visible == false)
            {
                return;
            }
            string LayerName = e.Node.Text;
            XrMapLib.ShapeMapLayer ML = Xr_.Layers.GetLayerAsShapeMap(LayerName);
            if (ML == null)
            {
                MessageBox.Show("ML is NULL! LayerName: " + LayerName);
                return;
            }
            // The branch depends on expansion and on the number of direct children; the position
            // test inside then picks up, down or middle. Example: a single layer with collapsed
            // labels matches Nodes[0] first, so it gets plus_up, not plus_down.
            if (e.Node.IsExpanded == false && e.Node.GetNodeCount(false) > 0)
            {
                if (Nodes[0] == e.Node)
                {
                    e.Graphics.DrawImage(imgPlusUp_, e.Bounds.Left + 2, e.Bounds.Top + (ItemHeight - 20) / 2, 20, 20);
                }
                else if (Nodes[Nodes.Count - 1] == e.Node)
                {
                    e.Graphics.DrawImage(imgPlusDown_, e.Bounds.Left + 2, e.Bounds.Top + (ItemHeight - 20) / 2, 20, 20);
                }
                else
                {
                    e.Graphics.DrawImage(imgPlusMiddle_, e.Bounds.Left + 2, e.Bounds.Top + (ItemHeight - 20) / 2, 20, 20);
                }
            }
            else if (e.Node.IsExpanded == true && e.Node.GetNodeCount(false) > 0)
            {
                if (Nodes[0] == e.Node)
                {
                    e.Graphics.DrawImage(imgMinusUp_, e.Bounds.Left + 2, e.Bounds.Top + (ItemHeight - 20) / 2, 20, 20);
                }
                else if (Nodes[Nodes.Count - 1] == e.Node)
                {
                    e.Graphics.DrawImage(imgMinusDown_, e.Bounds.Left + 2, e.Bounds.Top + (ItemHeight - 20) / 2, 20, 20);
                }
                else
                {
                    e.Graphics.DrawImage(imgMinusMiddle_, e.Bounds.Left + 2, e.Bounds.Top + (ItemHeight - 20) / 2, 20, 20);
                }
            }
            else
            {
                if (Nodes[0] == e.Node)
                {
                    e.Graphics.DrawImage(imgUp_, e.Bounds.Left + 2, e.Bounds.Top + (ItemHeight - 20) / 2, 20, 20);
                }
                else if (Nodes[Nodes.Count - 1] == e.Node)
                {
                    e.Graphics.DrawImage(imgDown_, e.Bounds.Left + 2, e.Bounds.Top + (ItemHeight - 20) / 2, 20, 20);
                }
                else
                {
                    e.Graphics.DrawImage(imgMiddle_, e.Bounds.Left + 2, e.Bounds.Top + (ItemHeight - 20) / 2, 20, 20);
                }
            }
            // The check box mirrors the layer's InnerVisible flag in Xr_, which OnDoubleClick
            // flips.
            XrMapLib.Visiblility layerVisibility = Xr_.Layers.GetVisibility(LayerName);
            if (layerVisibility.InnerVisible == true)
            {
                e.Graphics.DrawImage(imgChecked_, e.Bounds.Left + 16 + 2, e.Bounds.Top + (ItemHeight - 16) / 2, 16, 16);
            }
            else
            {
                e.Graphics.DrawImage(imgUnchecked_, e.Bounds.Left + 16 + 2, e.Bounds.Top + (ItemHeight - 16) / 2, 16, 16);
            }
            // The swatch frame uses imgBack_'s own size, centered vertically in the row.
            Rectangle inner = new Rectangle(e.Bounds.Left + 18 + 16 + 2, e.Bounds.Top + (ItemHeight - imgBack_.Height) / 2, imgBack_.Width, imgBack_.Height);
            e.Graphics.DrawImage(imgBack_, inner);
            // The drawing area is inset 3 pixels on the left and top and 6 on the right and
            // bottom. Example: a 24x24 frame gives a 15x15 target at +3,+3.
            Rectangle target = new Rectangle(inner.Left + 3, inner.Top + 3, inner.Width - 9, inner.Height - 9);
            // Colors are stored as OLE color values, so ColorTranslator.FromOle converts them, and
            // the symbol's Alpha is applied on top.
            Brush b = new SolidBrush(Color.FromArgb(ML.FillSymbol.Alpha, ColorTranslator.FromOle((int)ML.FillSymbol.Color)));
            Pen p = new Pen(Color.FromArgb(ML.LineSymbol.Alpha, ColorTranslator.FromOle((int)ML.LineSymbol.Color)), ML.LineSymbol.Width);
            // A style outside these five leaves the pen at its default solid dash style.
            if (ML.LineSymbol.Style == XrMapLib.XrLineStyleEnum.XrLineStyleSolid)
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            }
            else if (ML.LineSymbol.Style == XrMapLib.XrLineStyleEnum.XrLineStyleDot)
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            }
            else if (ML.LineSymbol.Style == XrMapLib.XrLineStyleEnum.XrLineStyleDash)
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            }
            else if (ML.LineSymbol.Style == XrMapLib.XrLineStyleEnum.XrLineStyleDashDot)
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
            }
            else if (ML.LineSymbol.Style == XrMapLib.XrLineStyleEnum.XrLineStyleDashDotDot)
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
            }
            if (ML.ShapeType == XrMapLib.XrShapeTypeEnum.XrShapeTypePoint)
            {
                // With no Tag, a circle of PointSize is drawn around the target's center. Example:
                // target left 39, width 15, PointSize 8 gives centerX 46 and an ellipse from x 42.
                if (e.Node.Tag == null)
                {
                    int PointSize = ML.PointSymbol.Size;
                    int centerX = (int)(target.Left + target.Width / 2.0);
                    int centerY = (int)(target.Top + target.Height / 2.0);
                    e.Graphics.FillEllipse(b, centerX - PointSize / 2, centerY - PointSize / 2, PointSize, PointSize);
                    e.Graphics.DrawEllipse(p, centerX - PointSize / 2, centerY - PointSize / 2, PointSize, PointSize);
                }
                else
                {
                    TOCItemTag oTag = e.Node.Tag as TOCItemTag;
                    Bitmap bmp = oTag.Bitmap;
                    // A tag bitmap is centered at its natural size and not scaled, so one larger
                    // than the target extends past it.
                    if (bmp != null)
                    {
                        int left = (int)(target.Left + (target.Width - bmp.Width) / 2.0);
                        int top = (int)(target.Top + (target.Height - bmp.Height) / 2.0);
                        e.Graphics.DrawImage(oTag.Bitmap, left, top, bmp.Width, bmp.Height);
                    }
                }
            }
            else if (ML.ShapeType == XrMapLib.XrShapeTypeEnum.XrShapeTypeLine)
            {
                // Line layers get a horizontal stroke across the vertical middle of the target in
                // the layer's pen.
                e.Graphics.DrawLine(p, target.Left, target.Top + target.Height / 2, target.Right, target.Top + target.Height / 2);
            }
            else if (ML.ShapeType == XrMapLib.XrShapeTypeEnum.XrShapeTypePolygon)
            {
                // Polygon layers get the whole target filled and outlined.
                e.Graphics.FillRectangle(b, target);
                e.Graphics.DrawRectangle(p, target);
            }
            if (e.Node.IsSelected)
            {
                // Only the measured text area is highlighted. The rectangle starts at Top+1, while
                // label rows use Top+2.
                SizeF size = e.Graphics.MeasureString(LayerName, Font, new PointF(e.Bounds.Left + 18 + 16 + 2 + 16 + 2 + 16 + 6, e.Bounds.Top + ItemHeight / 2), sf_);
                e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds.Left + 18 + 16 + 2 + 16 + 2 + 16 + 6, e.Bounds.Top + 1, size.Width, size.Height);
                e.Graphics.DrawString(LayerName, Font, SystemBrushes.HighlightText, e.Bounds.Left + 18 + 16 + 2 + 16 + 2 + 16 + 6, e.Bounds.Top + ItemHeight / 2, sf_);
            }
            else
            {
                e.Graphics.DrawString(LayerName, Font, SystemBrushes.ControlText, e.Bounds.Left + 18 + 16 + 2 + 16 + 2 + 16 + 6, e.Bounds.Top + ItemHeight / 2, sf_);
            }
        }
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // Each row is first cleared to white, then fully drawn by hand; setting DrawDefault to
            // false stops the default drawing on top.
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            bool bLayerNode = e.Node.Parent == null;
            e.Graphics.FillRectangle(Brushes.White, e.Bounds);
            if (bLayerNode)
            {//Layer Node
                DrawLayerItem(e);
            }
            else
            {//Label Node
                DrawLabelItem(e);
            }
            e.DrawDefault = false;
        }

        protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
        {
            // Expanding or collapsing is cancelled unless the last mouse-down landed on the glyph
            // column; see OnMouseDown.
            e.Cancel = !bEnableExpanding_;
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            e.Cancel = !bEnableExpanding_;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Ctrl plus a press on a layer node starts a drag carrying the layer name as text.
            // Presses on label nodes never drag.
            TreeNode node = GetNodeAt(e.X, e.Y);
            if (node != null)
            {
                if (node.Parent == null && (Control.ModifierKeys & Keys.Control) == Keys.Control)
                {
                    DoDragDrop(node.Text, DragDropEffects.Move);
                }
                else
                {
                    //Check
                    Rectangle pm = new Rectangle(2, node.Bounds.Top, 16, 16);
                    if (pm.Contains(e.X, e.Y))
                    {//Expanding
                        bEnableExpanding_ = true;
                    }
                    else
                    {//Selection
                        bEnableExpanding_ = false;
                    }
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            // Accepts every drag as a move without looking at the data; OnDragDrop checks the
            // format.
            drgevent.Effect = DragDropEffects.Move;
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            if (drgevent.Data.GetDataPresent(DataFormats.StringFormat))
            {
                /* retrieve the dropped string */
                string sourceLayerName = drgevent.Data.GetData(DataFormats.Text).ToString();
                // The drop point is read from the current mouse position and converted to client
                // coordinates.
                Point targetPoint = this.PointToClient(Control.MousePosition);
                TreeNode targetNode = GetNodeAt(targetPoint.X, targetPoint.Y);
                // The source is looked up by the dragged text among the top-level nodes, so the
                // dragged layer must still be in the tree.
                TreeNode sourceNode = Nodes.Find(sourceLayerName, false)[0];
                if (targetNode != null)
                {
                    // Dropping a layer on itself or on one of its own labels does nothing.
                    if (sourceNode == targetNode || sourceNode == targetNode.Parent)
                    {
                        return;
                    }
                    string targetLayerName;
                    // Dropping on a label row targets that label's parent layer.
                    if (targetNode.Parent == null)
                    {
                        targetLayerName = targetNode.Text;
                    }
                    else
                    {
                        targetLayerName = targetNode.Parent.Text;
                    }
                    // The map control is reordered first. The tree is then changed to match: the
                    // source is removed, and the target's index is read only after that removal.
                    // The source then goes in at that index, just above the target. Example: A,B,C
                    // with A dropped on C becomes B,C, then C is at index 1, giving B,A,C.
                    Xr_.Layers.MoveLayer(sourceLayerName, targetLayerName, false);
                    Nodes.Remove(sourceNode);
                    int i = Nodes.IndexOf(targetNode.Parent == null ? targetNode : targetNode.Parent);
                    Nodes.Insert(i, sourceNode);
                    Xr_.Update();
                }
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Only a right-button release over a layer node opens the shared context menu, shown
            // at the cursor converted to screen coordinates. Label nodes and empty space show
            // nothing.
            if (e.Button == MouseButtons.Right)
            {
                TreeNode treenode = GetNodeAt(e.X, e.Y);
                if (treenode != null)
                {
                    if (treenode.Parent == null)
                    {
                        Point Position = this.PointToScreen(new Point(e.X, e.Y));
                        contextMenu_.Show(Position);
                    }
                }
            }
            base.OnMouseUp(e);
        }
        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            // Releasing Ctrl during the drag cancels it, so Ctrl must be held for the whole drag.
            if ((Control.ModifierKeys & Keys.Control) != Keys.Control)
            {
                qcdevent.Action = DragAction.Cancel;
            }
            else
            {
                // While dragging, the selection follows the hovered layer; hovering a label
                // selects its parent. That lets the highlight show where the drop will land.
                Point viewPoint = this.PointToClient(Control.MousePosition);
                TreeNode node = GetNodeAt(viewPoint.X, viewPoint.Y);
                if (node == null)
                {
                    // Above the top edge, the node before TopNode is selected, so the highlight
                    // moves up past the first visible row. Nothing changes if TopNode is already
                    // the first node.
                    if (viewPoint.Y < 0)
                    {//Top에 있을 때
                        TreeNode TopPrevNode = this.TopNode.PrevNode;
                        if (TopPrevNode != null)
                        {
                            SelectedNode = TopPrevNode;
                        }
                    }
                }
                else
                {
                    if (node.Parent == null)
                    {
                        SelectedNode = node;
                    }
                    else
                    {
                        SelectedNode = node.Parent;
                    }
                }
            }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // EventArgs carries no coordinates, so the cursor's screen position is converted to
            // client coordinates for the hit tests.
            Point screenPoint = Cursor.Position;
            Point viewPoint = this.PointToClient(screenPoint);
            TreeNode treenode = GetNodeAt(viewPoint.X, viewPoint.Y);
            if (treenode != null)
            {
                if (treenode.Level != 0)
                {
                    // A label's check box is hit-tested at x=30, which matches where DrawLabelItem
                    // draws it. Map drawing is stopped before the label's visibility is flipped,
                    // then both the tree and the map repaint.
                    Rectangle check = new Rectangle(30, treenode.Bounds.Top, 16, 16);
                    if (check.Contains(viewPoint.X, viewPoint.Y))
                    {
                        Xr_.StopMapDrawing();
                        string layername = treenode.Parent.Text;
                        string labelname = treenode.Text;
                        XrMapLib.Label lbl = Xr_.Labels.GetLabel(layername, labelname);
                        lbl.Visibility.InnerVisible = !lbl.Visibility.InnerVisible;
                        this.Refresh();
                        Xr_.Update();
                    }
                    else
                    {
                        // A double-click from x=50 across the row's width opens the label property
                        // dialog. The dialog opens only if it reports itself valid for this layer
                        // and label pair.
                        Rectangle imagemaptext = new Rectangle(50, treenode.Bounds.Top, treenode.Bounds.Width, 16);
                        if (imagemaptext.Contains(viewPoint.X, viewPoint.Y))
                        {
                            string layername = treenode.Parent.Text;
                            string labelname = treenode.Text;
                            frmLabelProperty LabelPropertyDlg = new frmLabelProperty(Xr_, layername, labelname);
                            if (LabelPropertyDlg.IsValid())
                            {
                                LabelPropertyDlg.ShowDialog();
                            }
                        }
                    }
                }
                else
                {
                    // A layer's check box is at x=18. Flipping InnerVisible on the object from
                    // GetVisibility, then repainting both controls, shows the new state.
                    Rectangle check = new Rectangle(18, treenode.Bounds.Top, 16, 16);
                    if (check.Contains(viewPoint.X, viewPoint.Y))
                    {
                        string layername = treenode.Text;
                        XrMapLib.Visiblility oLayerVisibility = Xr_.Layers.GetVisibility(layername);
                        oLayerVisibility.InnerVisible = !oLayerVisibility.InnerVisible;
                        this.Refresh();
                        Xr_.Update();
                    }
                    else
                    {
                        // The 20x20 area at x=36 is the symbol swatch. The symbol dialog receives
                        // this TOC as well as the map and layer name.
                        Rectangle trans = new Rectangle(36, treenode.Bounds.Top, 20, 20);
                        if (trans.Contains(viewPoint.X, viewPoint.Y))
                        {
                            string layername = treenode.Text;
                            frmVectorMapSymbolProperty oVectorMapSymbolDlg = new frmVectorMapSymbolProperty(Xr_, layername, this);
                            if (oVectorMapSymbolDlg.IsValid)
                                oVectorMapSymbolDlg.ShowDialog();
                        }
                    }
                }
            }
            base.OnDoubleClick(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Selects the clicked node for any mouse button, including the right one.
            TreeNode treenode = GetNodeAt(e.X, e.Y);
            if (treenode != null)
            {
                SelectedNode = treenode;
            }
            base.OnMouseClick(e);
        }

        public bool AddLabelItem(string LayerName, string LabelExpressString)
        {
            // Returns false when the layer is not in the tree. A label added twice under one layer
            // is not checked for and appears twice.
            TreeNode[] treeNodeArray = Nodes.Find(LayerName, false);
            if (treeNodeArray.Length == 0)
            {//Not Found
                return false;
            }
            TreeNode layerNode = treeNodeArray[0];
            // Expand raises BeforeExpand, so it only takes effect while bEnableExpanding_ is true.
            layerNode.Expand();
            // Key and text are both the expression string; RemoveLabelItem and DrawLabelItem look
            // labels up by that text.
            TreeNode trvNode = layerNode.Nodes.Add(LabelExpressString, LabelExpressString);
            SelectedNode = trvNode;
            return true;
        }



        public bool AddLayerItem(string LayerName)
        {
            // A layer unknown to Xr_ is refused after a message box. A name already in the tree
            // returns false without a message.
            XrMapLib.ShapeMapLayer ML = Xr_.Layers.GetLayerAsShapeMap(LayerName);
            if (ML == null)
            {
                MessageBox.Show("존재하지 않는 레이어를 추가? LayerName : " + LayerName);
                return false;
            }
            TreeNode[] tn = Nodes.Find(LayerName, false);
            if (tn.Length != 0)
            {//Already exist
                return false;
            }
            // New layers are inserted at index 0, so the most recently added layer is listed
            // first. Its key equals its name for later Nodes.Find calls.
            TreeNode trvNode = Nodes.Insert(0, LayerName, LayerName);
            SelectedNode = trvNode;
            return true;
        }
        /// <summary>
        /// A missing layer leaves the current selection unchanged.
        /// </summary>
        public void SetLayerSelected(string LayerName)
        {
            TreeNode[] tn = Nodes.Find(LayerName, false);
            if (tn.Length != 0)
            {
                TreeNode trvNode = tn[0];
                SelectedNode = trvNode;
            }
            return;
        }
        /// <summary>
        /// Removing a layer node removes its label children with it. Returns false when the name is
        /// not found.
        /// </summary>
        public bool RemoveLayerItem(string LayerName)
        {
            TreeNode[] treeNodeArray = Nodes.Find(LayerName, false);
            if (treeNodeArray.Length == 0)
            {//Not Found
                return false;
            }
            TreeNode layerNode = treeNodeArray[0];
            Nodes.Remove(layerNode);
            return true;
        }
        public bool RemoveLabelItem(string LayerName, string LabelExpressString)
        {
            TreeNode[] treeNodeArray = Nodes.Find(LayerName, false);
            if (treeNodeArray.Length == 0)
            {//Not Found
                return false;
            }
            TreeNode layerNode = treeNodeArray[0];
            // When duplicate labels exist, only the first match is removed.
            TreeNode labelNode = layerNode.Nodes.Find(LabelExpressString, false)[0];
            layerNode.Nodes.Remove(labelNode);
            return true;
        }
    }
    /// <summary>
    /// Per-layer-node payload kept in TreeNode.Tag. When it is set on a point layer, DrawLayerItem
    /// draws its Bitmap in the swatch instead of the circle, and a null Bitmap draws nothing there.
    /// </summary>
    public class TOCItemTag
    {
        public Bitmap Bitmap { get; set; }
        public TOCItemTag()
        {
            Bitmap = null;
        }
    }
}

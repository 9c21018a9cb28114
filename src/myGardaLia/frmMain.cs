/*
 * Builds the main window: Xr_ fills the client area, toc_ is docked on the left, and a File menu
 * sits on top. Open runs the modal frmLoadLayers dialog for the chosen .ini file and then redraws
 * Xr_. Save hands Xr_ to XrLayerDefineIO and reports a failure in a message box. toc_ gets Xr_ and
 * the shared context menu, whose Remove Layer item deletes the layer that toc_.LayerName names.
 */
using System;
using System.Windows.Forms;
using AxXrMapLib;
namespace GardaLia
{
    public class frmMain : Form
    {
        internal AxXr Xr_ = new AxXr();
        internal TOC toc_;
        internal ContextMenuStrip layerContextMenu_ = new ContextMenuStrip();
        const string LayerDefinitionFilter = "Layer Definition (*.ini)|*.ini";

        public frmMain()
        {
            Text = "GardaLia";
            ClientSize = new System.Drawing.Size(800, 600);
            layerContextMenu_.Items.Add("Remove Layer", null, OnRemoveLayer);
            // The Remove Layer handler reads toc_.LayerName, so it acts on whatever layer toc_
            // reports when the item is clicked.
            toc_ = new TOC(Xr_, layerContextMenu_);
            toc_.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            toc_.ItemHeight = 22;
            toc_.AllowDrop = true;
            toc_.Dock = DockStyle.Left;
            toc_.Width = 220;
            Xr_.Dock = DockStyle.Fill;
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
            fileMenu.DropDownItems.Add("&Open Layer Definition...", null, OnOpenLayerDefinition);
            fileMenu.DropDownItems.Add("&Save Layer Definition...", null, OnSaveLayerDefinition);
            menu.Items.Add(fileMenu);
            // WinForms docks from the last-added control backward. The menu takes the top first,
            // then toc_ takes the left strip, and Xr_, added first, fills what remains.
            Controls.Add(Xr_);
            Controls.Add(toc_);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        void OnOpenLayerDefinition(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = LayerDefinitionFilter;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                new frmLoadLayers(Xr_, dlg.FileName, toc_).ShowDialog(this);
                // The refresh runs after the modal dialog closes, so layers loaded by
                // frmLoadLayers get drawn.
                Xr_.Refresh();
            }
        }

        void OnSaveLayerDefinition(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = LayerDefinitionFilter;
            // The && short-circuits: SaveToFile runs only after OK, and the message appears only
            // when it returns false.
            if (dlg.ShowDialog(this) == DialogResult.OK && !new XrLayerDefineIO().SaveToFile(Xr_, dlg.FileName))
            {
                MessageBox.Show("Saving " + dlg.FileName + " failed.");
            }
        }

        void OnRemoveLayer(object sender, EventArgs e)
        {
            string LayerName = toc_.LayerName;
            // The layer is removed from Xr_ and then its toc_ item, which keeps the two in step
            // before the redraw.
            Xr_.Layers.RemoveLayer(LayerName);
            toc_.RemoveLayerItem(LayerName);
            Xr_.Refresh();
        }
    }
}

/*
 * Shows a PropertyGrid for editing the label object that Xr_.Labels returns for one layer and
 * label expression. IsValid reports whether that lookup found a label, and closing the window
 * redraws the form that holds Xr_.
 */
using System;
using System.Windows.Forms;
using AxXrMapLib;
namespace GardaLia
{
    public class frmLabelProperty : Form
    {
        AxXr Xr_;
        XrMapLib.Label Label_;
        public frmLabelProperty(AxXr Xr, string LayerName, string LabelExpression)
        {
            Xr_ = Xr;
            // GetLabel can return null. The grid then has nothing to show, and IsValid returns
            // false.
            Label_ = Xr.Labels.GetLabel(LayerName, LabelExpression);
            Text = "Label " + LabelExpression + " - " + LayerName;
            StartPosition = FormStartPosition.CenterParent;
            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            grid.SelectedObject = Label_;
            Controls.Add(grid);
        }

        public bool IsValid()
        {
            return Label_ != null;
        }

        // The TOC and the map share the map's form: redraw it.
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // FindForm returns null while Xr_ is not placed on any form, which is why the check
            // follows.
            Form MapForm = Xr_.FindForm();
            if (MapForm != null)
            {
                MapForm.Refresh();
            }
        }
    }
}

/*
 * Builds the dialog in code from the collection it is given. Each setting the collection holds
 * gets one row, and the rows are stacked 28 pixels apart, so the dialog's height depends on how
 * many settings are present. OK writes the control values back into that same collection object,
 * so the caller sees the edits once the dialog closes. Cancel closes the dialog through its
 * DialogResult and writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace TorraNor.FODDs.eicSub2404
{
    /// <summary>
    /// The harvest import settings dialog (eicYield.ShowAdvanced). It shows a check box for each
    /// true/false setting and a number box for each delay that the collection holds. OK writes the
    /// values back as the strings ReadParameters uses; Cancel leaves the collection as it was.
    /// </summary>
    public class frmGrainHarvestParameters : Form
    {
        /// <summary>
        /// These lists fix which settings can be shown and in what order; any other key in the
        /// collection is never displayed or changed.
        /// </summary>
        private static readonly string[] _flags = { "UseStatusTransitionFilter", "MergeRegions", "IgnoreLoads" };
        private static readonly string[] _delays = { "StatusOnTransitionDelay", "StatusOffTransitionDelay", "OverrideYieldDelay", "OverrideMoistureDelay" };

        private NameValueCollection _parameters;
        private Dictionary<string, CheckBox> _checks = new Dictionary<string, CheckBox>();
        private Dictionary<string, NumericUpDown> _numbers = new Dictionary<string, NumericUpDown>();

        public frmGrainHarvestParameters(NameValueCollection parameters)
        {
            _parameters = parameters;
            Text = "Harvest Import Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;

            int top = 12;
            foreach (string name in _flags)
            {
                // A missing key gets no control, so OK never adds a key that was not already in
                // the collection.
                if (parameters[name] == null)
                    continue;
                CheckBox check = new CheckBox();
                check.Name = name;
                check.Text = name;
                // Any value other than "true" (in any case) starts unchecked, so "1" or "yes" will
                // be written back as "false" on OK.
                check.Checked = parameters[name].Equals("true", StringComparison.OrdinalIgnoreCase);
                check.SetBounds(12, top, 260, 22);
                Controls.Add(check);
                _checks.Add(name, check);
                top += 28;
            }
            foreach (string name in _delays)
            {
                if (parameters[name] == null)
                    continue;
                Label label = new Label();
                label.Text = name;
                label.SetBounds(12, top + 2, 180, 22);
                NumericUpDown number = new NumericUpDown();
                number.Name = name;
                number.Maximum = 1000;
                decimal value;
                // Unparsable text leaves the default of 0. A parsed value is clamped to 0..1000
                // because NumericUpDown rejects an out-of-range Value, so "1500" shows 1000 and
                // "-5" shows 0.
                if (decimal.TryParse(parameters[name], out value))
                    number.Value = Math.Max(number.Minimum, Math.Min(number.Maximum, value));
                number.SetBounds(200, top, 72, 22);
                Controls.Add(label);
                Controls.Add(number);
                _numbers.Add(name, number);
                top += 28;
            }

            Button ok = new Button();
            ok.Name = "btnOK";
            ok.Text = "OK";
            ok.SetBounds(116, top + 8, 75, 25);
            ok.Click += new EventHandler(OK_Click);
            Button cancel = new Button();
            cancel.Name = "btnCancel";
            cancel.Text = "Cancel";
            // Giving Cancel a DialogResult closes a modal dialog without running any handler, so
            // the collection stays as it was.
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(197, top + 8, 75, 25);
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter runs OK_Click and Escape acts as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(284, top + 45);
        }

        private void OK_Click(object sender, EventArgs e)
        {
            foreach (KeyValuePair<string, CheckBox> check in _checks)
                _parameters.Set(check.Key, check.Value.Checked ? "true" : "false");
            foreach (KeyValuePair<string, NumericUpDown> number in _numbers)
                _parameters.Set(number.Key, ((int)number.Value.Value).ToString());
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}

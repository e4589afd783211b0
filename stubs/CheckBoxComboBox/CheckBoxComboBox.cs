// Stand-in for the third-party PresentationControls.CheckBoxComboBox (a drop-down list of check
// boxes), which no registry here serves: the members FormMain uses only, written from its callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PresentationControls
{
    public class CheckBoxProperties
    {
        public Color ForeColor { get; set; }
    }

    /// <summary>
    /// A combo box whose drop-down shows one check box per item. CheckBoxItems[0] stands for no
    /// item; CheckBoxItems[i + 1] is the box of Items[i].
    /// </summary>
    public class CheckBoxComboBox : ComboBox
    {
        private readonly List<CheckBox> checkBoxItems = new List<CheckBox>();
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel();
        private readonly ToolStripDropDown popup = new ToolStripDropDown();

        public CheckBoxProperties CheckBoxProperties { get; set; }
        public string DisplayMemberSingleItem { get; set; }
        public event EventHandler CheckBoxCheckedChanged;

        public CheckBoxComboBox()
        {
            CheckBoxProperties = new CheckBoxProperties { ForeColor = SystemColors.ControlText };
            panel.FlowDirection = FlowDirection.TopDown;
            panel.WrapContents = false;
            panel.AutoSize = true;
            popup.Items.Add(new ToolStripControlHost(panel));
        }

        public List<CheckBox> CheckBoxItems
        {
            get
            {
                if (checkBoxItems.Count != Items.Count + 1)
                    Build();
                return checkBoxItems;
            }
        }

        /// <summary>
        /// Removes the items and their check boxes.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
            Build();
        }

        private void Build()
        {
            panel.Controls.Clear();
            checkBoxItems.Clear();
            checkBoxItems.Add(new CheckBox());
            foreach (var item in Items)
            {
                var box = new CheckBox { Text = item.ToString(), AutoSize = true, ForeColor = CheckBoxProperties.ForeColor };
                box.CheckedChanged += delegate { CheckBoxCheckedChanged?.Invoke(this, EventArgs.Empty); };
                checkBoxItems.Add(box);
                panel.Controls.Add(box);
            }
        }

        /// <summary>
        /// The list of check boxes opens in place of the plain list.
        /// </summary>
        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            var boxes = CheckBoxItems;
            BeginInvoke(new MethodInvoker(delegate
            {
                DroppedDown = false;
                popup.Show(this, 0, Height);
            }));
        }
    }
}

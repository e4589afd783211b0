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
        private readonly List<ToolStripMenuItem> checkBoxItems = new List<ToolStripMenuItem>();
        private readonly ToolStripDropDown popup = new ToolStripDropDown();

        public CheckBoxProperties CheckBoxProperties { get; set; }
        public string DisplayMemberSingleItem { get; set; }
        public event EventHandler CheckBoxCheckedChanged;

        public CheckBoxComboBox()
        {
            CheckBoxProperties = new CheckBoxProperties { ForeColor = SystemColors.ControlText };
            // The plain list is not shown: the check boxes open in its place, and stay open while
            // they are ticked.
            DropDownHeight = 1;
            popup.Closing += (s, e) => e.Cancel = e.CloseReason == ToolStripDropDownCloseReason.ItemClicked;
        }

        public List<ToolStripMenuItem> CheckBoxItems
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
            popup.Items.Clear();
            checkBoxItems.Clear();
            checkBoxItems.Add(new ToolStripMenuItem());
            foreach (var item in Items)
            {
                var box = new ToolStripMenuItem(item.ToString()) { CheckOnClick = true, ForeColor = CheckBoxProperties.ForeColor };
                box.CheckedChanged += delegate { CheckBoxCheckedChanged?.Invoke(this, EventArgs.Empty); };
                checkBoxItems.Add(box);
                popup.Items.Add(box);
            }
        }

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

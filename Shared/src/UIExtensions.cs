using System;
using System.Windows.Forms;

namespace Shared
{
    /// <summary>
    /// Control helpers that may be called from any thread: each does its work on the control's own
    /// thread and waits for it.
    /// </summary>
    public static class UIExtensions
    {
        /// <summary>
        /// Asks the control's form, whose handle the UI thread made, since a control that has no
        /// handle yet would make one on the calling thread.
        /// </summary>
        static void UIInvoke(Control control, MethodInvoker action)
        {
            Control owner = control.FindForm() ?? control;
            if (owner.InvokeRequired)
                owner.Invoke(action);
            else
                action();
        }

        public static void UISetText(this TextBox textBox, string text)
        {
            UIInvoke(textBox, delegate { textBox.Text = text; });
        }

        /// <summary>
        /// Sets the range, puts the value at its minimum and shows the bar.
        /// </summary>
        public static void UIInit(this ProgressBar progressBar, int min, int max)
        {
            UIInvoke(progressBar, delegate
            {
                progressBar.Minimum = min;
                progressBar.Maximum = max;
                progressBar.Value = min;
                progressBar.Visible = true;
            });
        }

        public static void UISetValue(this ProgressBar progressBar, int value)
        {
            UIInvoke(progressBar, delegate { progressBar.Value = value; });
        }

        /// <summary>
        /// One step forward; the value stops at the maximum.
        /// </summary>
        public static void UIIncValue(this ProgressBar progressBar)
        {
            UIInvoke(progressBar, delegate
            {
                if (progressBar.Value < progressBar.Maximum)
                    progressBar.Value++;
            });
        }

        public static int UIGetSelectedIndex(this ComboBox comboBox)
        {
            int index = -1;
            UIInvoke(comboBox, delegate { index = comboBox.SelectedIndex; });
            return index;
        }

        public static void UIMessageBox(this Form form, string text)
        {
            UIInvoke(form, delegate { MessageBox.Show(form, text); });
        }
    }
}

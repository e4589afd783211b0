/*
 * Saves the values of a form's input controls to an XML file and restores them later. Under the
 * root element, each form has a child element named after Form.Name, and each saved control has a
 * child element named after the control, holding its value as text. Both directions recurse only
 * into GroupBox containers, so the controls of every group land in the same form section. The
 * default file name is the entry assembly name up to its first '_' plus ".xml", optionally in the
 * temp folder. CurrentFile records the last file saved or loaded successfully.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;

namespace Shared
{
  public static class SaveFormExtensions
  {
    public static string CurrentFile = "";

    static String GetName(Form form)
    {
      return form.Name;
    }

    /// <summary>
    /// Control names must be unique across groups, since all groups share one section.
    /// </summary>
    static void SaveControls(Control.ControlCollection controls, XmlDocument doc, XmlNode sectionNode)
    {
       foreach (Control control in controls)
       {
        if (control is GroupBox)
        {
          SaveControls(control.Controls, doc, sectionNode); 
        }
        else
        {
          // The control name becomes the element name, so it must be a valid XML name, or
          // CreateElement throws.
          XmlNode node = doc.CreateElement(control.Name);

          if (control is TextBox)
          {
            node.InnerText = ((TextBox)control).Text;
          }

          if (control is ComboBox)
          {
            ComboBox cb = (ComboBox)control;
            if (cb.SelectedIndex == -1)
              node.InnerText = "";
            else
              node.InnerText = cb.SelectedItem.ToString();
          }

          if (control is CheckBox)
          {
            node.InnerText = ((CheckBox)control).Checked ? "1" : "0";
          }

          if (control is  RadioButton)
          {
            node.InnerText = ((RadioButton)control).Checked ? "1" : "0";
          }

          if (control is CheckedListBox)
          {
            StringBuilder str = new StringBuilder();
            // Checked lists are stored as one '1' or '0' per item, in item order; for example,
            // "101".
            for (int i = 0; i < ((CheckedListBox)control).Items.Count; i++)
            {
              if (((CheckedListBox)control).GetItemChecked(i))
                str.Append('1');
              else
                str.Append('0');
            }
            node.InnerText = str.ToString();
          }

          if (control is ListView)
          {
            StringBuilder str = new StringBuilder();
            for (int i = 0; i < ((ListView)control).Items.Count; i++)
            {
              if (((ListView)control).Items[i].Checked)
                str.Append('1');
              else
                str.Append('0');
            }
            node.InnerText = str.ToString();
          }

          if (control is NumericUpDown)
          {
            node.InnerText = ((NumericUpDown)control).Value.ToString();
          }
          if (control is TrackBar)
          {
            node.InnerText = ((TrackBar)control).Value.ToString();
          }

          // Controls with empty text, or of types not handled above, write nothing. On load, such
          // controls are left as they are.
          if (!String.IsNullOrEmpty(node.InnerText))
            sectionNode.AppendChild(node);
        }
      }
    }

    public static void SaveForm(this Form form)
    {
      SaveForm(form, false, null);
    }

    public static void SaveForm(this Form form, Boolean tempDir, Control[] ignored)
    {
      // An entry assembly named "Tool_Test" gives "Tool.xml".
      string fileName = Assembly.GetEntryAssembly().GetName().Name.Split('_')[0] + ".xml";
      if (tempDir)
        fileName = Path.GetTempPath() + fileName;

      SaveForm(form, fileName, ignored);
    }

    public static void SaveForm(this Form form, string fileName, Control[] ignored)
    {
      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      XmlNode root;
      XmlNode formNode = null;

      try
      {
        // ".xml" is appended unless the name already ends with it, in any case.
        if (!fileName.ToLower().EndsWith(".xml"))
          fileName += ".xml";
        // An existing file is reused, so the sections of other forms are kept and only this form's
        // section is replaced.
        if (File.Exists(fileName))
        {
          doc.Load(fileName);

          XmlNode node = doc.DocumentElement;

          formNode = node.SelectSingleNode(GetName(form));

          if (formNode == null)
          {
            formNode = doc.CreateElement(GetName(form));
            node.AppendChild(formNode);
          }
        }
      }
      catch
      {
      }

      // formNode is still null when the file is missing or failed to load. A fresh document then
      // holds only this form's section and overwrites the file.
      if (formNode == null)
      {
        root = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
        doc.AppendChild(root);

        XmlNode node = doc.CreateElement("Configuration");
        formNode = doc.CreateElement(GetName(form));

        node.AppendChild(formNode);
        doc.AppendChild(node);
      }
      // Clears the old values, so controls that now have empty values drop out of the file.
      formNode.RemoveAll();

      SaveControls(form.Controls, doc, formNode);

      // Unlike loading, save errors reach the caller, and CurrentFile is then not updated.
      doc.Save(fileName);

      CurrentFile = fileName;
    }

    static void LoadControls(Control.ControlCollection controls, XmlNode sectionNode, Control[] allowedControls)
    {
      foreach (Control control in controls)
      {
        if (control is GroupBox)
        {
          LoadControls(control.Controls, sectionNode, allowedControls);
        }
        else
        {
          // A null allowedControls loads every control. Otherwise only controls whose names match
          // a name in the list are loaded.
          if (allowedControls != null)
          {
            Boolean found = false;
            foreach (Control c in allowedControls)
            {
              if (control.Name.Equals(c.Name))
              {
                found = true;
                break;
              }
            }
            if (!found)
            {
              continue;
            }
          }


          XmlNode node = sectionNode.SelectSingleNode(control.Name);
          if (node != null)
          {
            // Each control has its own try, so a bad number or an out-of-range value skips just
            // that control.
            try
            {
              String value = node.InnerText;

              if (control is TextBox)
              {
                ((TextBox)control).Text = value;
              }

              if (control is ComboBox)
              {
                ComboBox cb = ((ComboBox)control);
                if(!String.IsNullOrEmpty(value))
                {
                  cb.SelectedIndex = cb.Items.IndexOf(value);
                  // The same '+' fallback as Port_DropDown, so a port saved with or without its
                  // marker is still found.
                  if (cb.SelectedIndex == -1 && value.StartsWith("+COM"))
                    cb.SelectedIndex = cb.Items.IndexOf(value.Substring(1));

                  if (cb.SelectedIndex == -1 && value.StartsWith("COM"))
                    cb.SelectedIndex = cb.Items.IndexOf("+" + value);
                }
                else
                {
                  // An empty stored value selects the first item.
                  if (cb.Items.Count > 0)
                    cb.SelectedIndex = 0;
                }
              }

              if (control is CheckBox)
              {
                ((CheckBox)control).Checked = value.Equals("1");
              }

              if (control is RadioButton)
              {
                ((RadioButton)control).Checked = value.Equals("1");
              }

              if (control is CheckedListBox)
              {
                // Items beyond the length of the stored string end up unchecked.
                for (int i = 0; i < ((CheckedListBox)control).Items.Count; i++)
                {
                  ((CheckedListBox)control).SetItemChecked(i, i < value.Length && value[i] == '1');
                }
              }

              if (control is ListView)
              {
                for (int i = 0; i < ((ListView)control).Items.Count; i++)
                {
                  ((ListView)control).Items[i].Checked = (i < value.Length && value[i] == '1');
                }
              }

              if (control is NumericUpDown)
              {
                ((NumericUpDown)control).Value = decimal.Parse(value);
              }
              if (control is TrackBar)
              {
                ((TrackBar)control).Value = int.Parse(value);
              }
            }
            catch
            {
            }
          }
        }
      }
    }

    public static Boolean LoadForm(this Form form)
    {
      return LoadForm(form, false, null);
    }

    public static Boolean LoadForm(this Form form, Boolean tempDir, Control[] allowedControls)
    {
      string fileName = Assembly.GetEntryAssembly().GetName().Name.Split('_')[0] + ".xml";
      if (tempDir)
        fileName = Path.GetTempPath() + fileName;

      return LoadForm(form, fileName, allowedControls);
    }

    /// <summary>
    /// Returns false when the file is missing or unreadable, or has no section for this form.
    /// CurrentFile changes only when the load succeeds.
    /// </summary>
    public static Boolean LoadForm(this Form form, string fileName, Control[] allowedControls)
    {      
      try
      {
        if (!fileName.ToLower().EndsWith(".xml"))
          fileName += ".xml";
        if (!File.Exists(fileName))
          return false;

        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;

        doc.Load(fileName);

        XmlNode root = doc.DocumentElement;

        XmlNode node = root.SelectSingleNode(GetName(form));

        if (node != null)
        {
          LoadControls(form.Controls, node, allowedControls);
          CurrentFile = fileName;
          return true;
        }
      }
      catch
      {
      }
      return false;
    }
  }
}

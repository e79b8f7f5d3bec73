// Stand-in for the maker's QC value table (WPF control, not to be had): a heading and one row per
// entry of a template file, each a label and a value.
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace NovelQCGeneralControl
{
    public class NovelQCValueTablePanel : UserControl
    {
        private readonly TextBlock m_heading = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(4) };
        private readonly StackPanel m_rows = new StackPanel();
        private readonly Dictionary<string, TextBlock> m_dictValues = new Dictionary<string, TextBlock>();
        private readonly Dictionary<string, FrameworkElement> m_dictRows = new Dictionary<string, FrameworkElement>();

        public NovelQCValueTablePanel()
        {
            m_rows.Children.Add(m_heading);
            Content = new ScrollViewer { Content = m_rows };
        }

        public string QCValueTableDisplayName
        {
            get { return m_heading.Text; }
            set { m_heading.Text = value; }
        }

        /// <summary>
        /// Shows one row per Value element (Key, Label) of the template; a missing file leaves the
        /// table empty.
        /// </summary>
        public void LoadTableDataTemplateFile(string strFileName)
        {
            if (!File.Exists(strFileName))
            {
                return;
            }
            foreach (XElement item in XDocument.Load(strFileName).Root.Elements("Value"))
            {
                string strKey = (string)item.Attribute("Key");
                TextBlock value = new TextBlock { Margin = new Thickness(4) };
                DockPanel row = new DockPanel();
                row.Children.Add(new TextBlock { Text = (string)item.Attribute("Label"), Width = 140, Margin = new Thickness(4) });
                row.Children.Add(value);
                m_rows.Children.Add(row);
                m_dictValues[strKey] = value;
                m_dictRows[strKey] = row;
            }
        }

        public void SetValueData(string strKey, string strText)
        {
            if (m_dictValues.ContainsKey(strKey))
            {
                m_dictValues[strKey].Text = strText;
            }
        }

        public void HideValueData(string strKey, bool bHide)
        {
            if (m_dictRows.ContainsKey(strKey))
            {
                m_dictRows[strKey].Visibility = bHide ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}

/*
 * Loads an XML data file when constructed and walks the root element's children, passing over each
 * child whose name differs from Config.BlockXMLName. The config node and block types only carry
 * public settings fields.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace Shared {
    class XMLEditConfigNode {
        public enum NodeType {  String, Int, Hex, Boolean }

        public string Name;
        public NodeType Type;
        public string InitialValue;
    }
    class XMLEditConfig {
        public string BlockXMLName;
        public string BlockDisplayTagName;
        public bool AllowBlockDuplicates = false;
    }
    class XMLEdit {
        private string DataFile;
        private XMLEditConfig Config;

        public XMLEdit(string datafile, XMLEditConfig config) {
            DataFile = datafile;
            Config = config;

            XmlDocument doc = new XmlDocument();
            // With XmlResolver set to null, Load does not fetch external resources such as a DTD
            // referenced by the file.
            doc.XmlResolver = null;
            try {
                doc.Load(DataFile);
                XmlNode currentNode = doc.DocumentElement;

                foreach (XmlNode node in currentNode.ChildNodes) {
                    if (!node.Name.Equals(Config.BlockXMLName)) continue;
                }
            } catch (Exception ex) {
                // Any load or parse failure is rethrown as a plain Exception carrying the original
                // message, so callers lose the original exception type and inner stack.
                throw new Exception("Error loading configuration file: " + ex.Message);
            }
        }
    }
}

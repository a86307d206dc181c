/*
 * Loads an XML settings document on first use and lets callers fetch child elements by name,
 * creating and saving any missing one at once. RootNode must be read first, directly or through
 * CheckConf, because Save does nothing while the document is unloaded.
 */
using System;
using System.IO;
using System.Xml;

namespace ModbusMonitor
{
    /// <summary>
    /// Keeps the settings in an XML file, ModbusMonitor.conf, under the SelreTra folder in the
    /// local application data folder. The file is loaded once, on first access.
    /// </summary>
    public static class Configuration
    {
        static XmlDocument Doc;
        static FileInfo fi;

        /// <summary>
        /// Builds the path and creates the folder if needed. A missing file is first written with
        /// an empty root element and then read back from disk.
        /// </summary>
        public static XmlNode RootNode
        {
            get
            {
                //datadir
                if (Doc == null)
                {
                    string path;
                    path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    System.Text.StringBuilder  ts = new System.Text.StringBuilder(path);
                    ts.Append("\\SelreTra");
                    DirectoryInfo md = new DirectoryInfo(ts.ToString());
                    if (!md.Exists) { md.Create(); }
                    Doc = new XmlDocument();
                    ts = new System.Text.StringBuilder(md.FullName);
                    ts.Append("\\ModbusMonitor.conf");
                    fi = new FileInfo(ts.ToString());
                    if (fi.Exists)
                    {
                        Doc.Load(fi.FullName);
                    }
                    else
                    {
                        Doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><ModbusMonitor></ModbusMonitor>");
                        Doc.Save(fi.FullName);
                        Doc = new XmlDocument();
                        Doc.Load(fi.FullName);
                    }
                }
                return Doc.DocumentElement;
            }
        }

        public static XmlNode CheckConf(String Name)
        {
            return CheckConf(RootNode, Name, null);
        }
        public static XmlNode CheckConf(String Name, String Default)
        {
            return CheckConf(RootNode, Name, Default);
        }

        public static XmlNode CheckConf(XmlNode RefNode, String Name)
        {
            return CheckConf(RefNode, Name, null);
        }

        /// <summary>
        /// RefNode[Name] gives the first child element with that name. A missing one is created,
        /// given Default as text only when Default is non-empty, appended and saved at once, so
        /// each lookup of a new name writes the file.
        /// </summary>
        public static XmlNode CheckConf(XmlNode RefNode, String Name, String Default)
        {
            XmlNode node = RefNode[Name];
            if (node == null)
            {
                node = RefNode.OwnerDocument.CreateNode(XmlNodeType.Element, Name, null);
                if ((Default != null) && (Default.Length > 0))
                {
                    node.InnerText = Default;
                }
                RefNode.AppendChild(node);
                Save();
            }
            return node;
        }

        /// <summary>
        /// Does nothing until RootNode has loaded the document, because fi is set in that same
        /// step.
        /// </summary>
        public static void Save()
        {
            if (Doc != null) { Doc.Save(fi.FullName); }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LayoutModifier
{
    /// <summary>
    /// Adds the product's tab, holding the three picture fields, to the contact layouts of a
    /// database. A layout (*.cly in &lt;Location&gt;/Layouts/) is XML:
    /// &lt;Layout Name="Contact"&gt;&lt;Tab Name="Business"&gt;&lt;Field Name="TBL_CONTACT.COMPANYNAME" /&gt;&lt;/Tab&gt;&lt;/Layout&gt;.
    /// </summary>
    class Modifier
    {
        public string FieldName_NameCardFront;
        public string FieldName_NameCardBack;
        public string FieldName_Logo;

        /// <summary>
        /// Makes sure the PAD file's Location names an existing folder; when it is missing or does
        /// not exist, it becomes the PAD file's own folder.
        /// </summary>
        public static void CheckLocationTag(string padFile)
        {
            XDocument pad = XDocument.Load(padFile);
            string location = (string)pad.Root.Element("Location");
            if (location == null || Directory.Exists(location) == false)
            {
                pad.Root.SetElementValue("Location", Path.GetDirectoryName(Path.GetFullPath(padFile)));
                pad.Save(padFile);
            }
        }

        /// <summary>The layouts of the database; empty when there are none.</summary>
        public static string[] GetLayouts(string padFile)
        {
            string folder = Path.Combine((string)XDocument.Load(padFile).Root.Element("Location"), "Layouts");
            if (Directory.Exists(folder) == false)
            {
                return new string[0];
            }
            return Directory.GetFiles(folder, "*.cly");
        }

        /// <summary>Whether the layout has a tab of that name; false also when it cannot be read.</summary>
        public static bool HasWorldCardLayout(string clyFile, string productName)
        {
            try
            {
                return XDocument.Load(clyFile).Root.Elements("Tab").Any(tab => (string)tab.Attribute("Name") == productName);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Keeps a copy of the layout as it is now in &lt;layout's folder&gt;/&lt;productName&gt;/, so it can be restored.</summary>
        public static void CreateWorldCardLayoutPath(string clyFile, string productName)
        {
            string folder = Path.Combine(Path.GetDirectoryName(clyFile), productName);
            Directory.CreateDirectory(folder);
            File.Copy(clyFile, Path.Combine(folder, Path.GetFileName(clyFile)), true);
        }

        /// <summary>
        /// Adds a tab named productName with the three picture fields and writes the layout into
        /// outputFolder under its own file name. False when the layout cannot be read or written.
        /// </summary>
        public bool Modify(string clyFile, string outputFolder, out string outputXmlFile, string productName)
        {
            outputXmlFile = string.Empty;
            try
            {
                XDocument layout = XDocument.Load(clyFile);
                layout.Root.Add(new XElement("Tab", new XAttribute("Name", productName),
                    new XElement("Field", new XAttribute("Name", FieldName_NameCardFront)),
                    new XElement("Field", new XAttribute("Name", FieldName_NameCardBack)),
                    new XElement("Field", new XAttribute("Name", FieldName_Logo))));
                string output = Path.Combine(outputFolder, Path.GetFileName(clyFile));
                layout.Save(output);
                outputXmlFile = output;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

/*
 * Checks what Initialize does to the database after LogOn. It adds three picture fields and gives
 * each layout a WorldCard tab listing their columns. It keeps each layout's previous text as a
 * copy under Layouts/WorldCard, and it does neither of these twice when run again. A missing
 * Layouts folder or a layout that is not XML is reported by error code while Initialize still
 * returns true.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Act.Framework.Database;
using ACT12Addin;
using Xunit;

namespace ACT12Addin.Tests
{
    public class InitializeTests : SampleDatabase
    {
        public InitializeTests()
        {
            Assert.True(card.LogOn(Pad, "Tester", ""));
        }

        string[] PictureColumns()
        {
            // Column names carry the TBL_CONTACT. prefix because that is the form the tab's Field
            // elements name them by.
            return card.GetFieldDescriptors().Where(f => f.FieldDataType == FieldDataType.Picture).Select(f => "TBL_CONTACT." + f.ColumnName).ToArray();
        }

        static XElement[] WorldCardTabs(string layout)
        {
            // Returns all top-level Tab elements named WorldCard, so a duplicate tab shows up as a
            // second element.
            return XDocument.Load(layout).Root.Elements("Tab").Where(t => (string)t.Attribute("Name") == "WorldCard").ToArray();
        }

        [Fact]
        public void InitializeAddsThePictureFieldsAndTheTabOnce()
        {
            string[] layouts = Directory.GetFiles(Layouts);
            // The layout texts are read before Initialize, to compare with the copies it keeps.
            string[] originals = layouts.Select(File.ReadAllText).ToArray();
            Stopwatch watch = Stopwatch.StartNew();
            Assert.True(card.Initialize(Pad));
            // A lookup that succeeds is not retried.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "Initialize took " + watch.Elapsed);

            Assert.Equal(new[] { "Name Card-Front", "Name Card-Back", "Logo" },
                card.GetFieldDescriptors().Where(f => f.FieldDataType == FieldDataType.Picture).Select(f => f.DisplayName));
            string[] columns = PictureColumns();
            for (int i = 0; i < layouts.Length; i++)
            {
                XElement tab = WorldCardTabs(layouts[i]).Single();
                Assert.Equal(columns, tab.Elements("Field").Select(f => (string)f.Attribute("Name")));
                // The copy has the layout's file name inside Layouts/WorldCard and holds the
                // layout's text from before the tab was added.
                Assert.Equal(originals[i], File.ReadAllText(Path.Combine(Layouts, "WorldCard", Path.GetFileName(layouts[i]))));
            }

            // Running Initialize again adds no fields and no second tab.
            Assert.True(card.Initialize(Pad));
            Assert.Equal(columns, PictureColumns());
            Assert.All(layouts, layout => Assert.Single(WorldCardTabs(layout)));
        }

        [Fact]
        public void InitializeWithoutLayoutsReportsNotFoundCly()
        {
            // Without the Layouts folder, Initialize still succeeds and adds the three picture
            // fields, reporting MSG_NOT_FOUND_CLY.
            Directory.Delete(Layouts, true);
            Assert.True(card.Initialize(Pad));
            Assert.Equal(ACT9MSG_ErrorCode.MSG_NOT_FOUND_CLY, ErrorCode());
            Assert.Equal(3, PictureColumns().Length);
        }

        [Fact]
        public void ALayoutThatIsNotXmlReportsAddTabErrorAndTheOthersGetTheTab()
        {
            string broken = Path.Combine(Layouts, "Broken.cly");
            // A .cly file that is not XML is left as it was and reported with MSG_ADD_TAB_ERROR.
            File.WriteAllText(broken, "not a layout");
            Assert.True(card.Initialize(Pad));
            Assert.Equal(ACT9MSG_ErrorCode.MSG_ADD_TAB_ERROR, ErrorCode());
            Assert.Equal("not a layout", File.ReadAllText(broken));
            // GetFiles lists only top-level files, so the copies in the WorldCard folder are not
            // checked here.
            Assert.All(Directory.GetFiles(Layouts).Where(f => f != broken), layout => Assert.Single(WorldCardTabs(layout)));
        }
    }
}

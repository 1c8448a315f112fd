/*
 * Tests UpdateReferenceHelper.UpdateReference, which maps the resource ids in smali files from an
 * original resource list to a target list. Each instance gets a fresh temp folder with one smali
 * file and two lists. The fourth argument set to true only reports the mappings, while false
 * rewrites the files.
 */
using System.IO;
using System.Linq;
using Soltemex.DroidBuilder.Helpers;
using Xunit;

namespace Soltemex.DroidBuilder.Tests
{
    public class UpdateReferenceHelperTests
    {
        private readonly string _folder = TestData.NewFolder();
        private readonly string _smali;
        private readonly string _original;
        private readonly string _target;

        public UpdateReferenceHelperTests()
        {
            _smali = Path.Combine(_folder, "smali", "com", "example", "Main.smali");
            // The four constants are icon's old id, title's id, an id in neither list, and logo's
            // old id.
            TestData.WriteFile(_smali, "const v0, 0x7f020000\nconst v1, 0x7f050000\nconst v2, 0x12345678\nconst v3, 0x7f020003\n");
            _original = Path.Combine(_folder, "original.xml");
            File.WriteAllText(_original, "<resources>" +
                "<public type=\"drawable\" name=\"icon\" id=\"0x7f020000\" />" +
                "<public type=\"id\" name=\"title\" id=\"0x7f050000\" />" +
                "<public type=\"drawable\" name=\"logo\" id=\"0x7f020003\" /></resources>");
            // The new id of icon is the old id of logo, which moves on in turn.
            // The id entry of the same name comes first, so a match by name alone would take it.
            _target = Path.Combine(_folder, "target.xml");
            File.WriteAllText(_target, "<resources>" +
                "<public type=\"id\" name=\"icon\" id=\"0x7f060001\" />" +
                "<public type=\"drawable\" name=\"icon\" id=\"0x7f020003\" />" +
                "<public type=\"id\" name=\"title\" id=\"0x7f050000\" />" +
                "<public type=\"drawable\" name=\"logo\" id=\"0x7f020004\" /></resources>");
        }

        [Fact]
        public void SearchOnlyFindsTheEntryOfTheSameTypeAndLeavesTheFiles()
        {
            // Three references are expected, one for each entry in the original list.
            var references = UpdateReferenceHelper.UpdateReference(_folder, _original, _target, true).ToList();

            Assert.Equal(3, references.Count);
            var icon = references.Single(r => r.Name == "icon");
            Assert.Equal("drawable", icon.Type);
            // Icon's old drawable id 0x7f020000 maps to the drawable icon at 0x7f020003, not to
            // the id entry 0x7f060001 listed first.
            Assert.Equal(0x7f020003L, icon.UpdatedValue);
            // Title has the same id in both lists, and the test expects 0 for it.
            Assert.Equal(0L, references.Single(r => r.Name == "title").UpdatedValue);
            // In search mode the smali file keeps its old ids.
            Assert.Contains("0x7f020000", File.ReadAllText(_smali));
        }

        [Fact]
        public void UpdateRewritesTheSmaliFiles()
        {
            UpdateReferenceHelper.UpdateReference(_folder, _original, _target, false);

            // Traced: v0 goes from 0x7f020000 to 0x7f020003, and v3 goes from 0x7f020003 to
            // 0x7f020004. Each constant moves only once, so v0 does not go on to 0x7f020004. v1
            // has the same id in both lists and v2 is in neither list, so both stay as they were.
            Assert.Equal("const v0, 0x7f020003\nconst v1, 0x7f050000\nconst v2, 0x12345678\nconst v3, 0x7f020004\n", File.ReadAllText(_smali));
        }
    }
}

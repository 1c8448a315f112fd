/*
 * Tests the shared helpers: the XML save and load round trip, copying by serialization, the quick
 * size-and-time file comparison, and appending to the error log. Each test works in a fresh folder
 * from TestData.NewFolder, except the logger test, which reads error.log in the application
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Soltemex.DroidBuilder.Common;
using Soltemex.DroidBuilder.Diff;
using Soltemex.DroidBuilder.Helpers;
using Xunit;

namespace Soltemex.DroidBuilder.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SaveXmlAndLoadXmlKeepTheValues()
        {
            string fileName = Path.Combine(TestData.NewFolder(), "reference.xml");
            Util.SaveXml(fileName, new ResourceReference() { Type = "drawable", Name = "icon", Value = 0x7f020000 });
            // The second save writes to the same file, so the load below must return the later
            // values. This shows that SaveXml replaces the file instead of appending to it.
            Util.SaveXml(fileName, new ResourceReference() { Type = "id", Name = "title", Value = 0x7f050000 });

            ResourceReference loaded = Util.LoadXml<ResourceReference>(fileName);

            Assert.Equal("id", loaded.Type);
            Assert.Equal("title", loaded.Name);
            Assert.Equal(0x7f050000L, loaded.Value);
            // A file that does not exist is expected to give null instead of an exception.
            Assert.Null(Util.LoadXml<ResourceReference>(fileName + ".missing"));
        }

        [Fact]
        public void CloneCopiesASerializableGraphOnly()
        {
            List<string> source = new List<string>() { "core.jar", "framework.jar" };

            List<string> copy = Util.Clone(source);

            Assert.NotSame(source, copy);
            Assert.Equal(source, copy);
            // The test's name ties this ArgumentException to RomItem not being copyable by
            // serialization.
            Assert.Throws<ArgumentException>(() => Util.Clone(new RomItem(false, "boot.img")));
        }

        [Fact]
        public void QuickDiffComparesSizeAndTime()
        {
            string folder = TestData.NewFolder();
            string a = Path.Combine(folder, "a.prop");
            string b = Path.Combine(folder, "b.prop");
            File.WriteAllText(a, "one");
            File.WriteAllText(b, "two");
            DateTime time = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(a, time);
            File.SetLastWriteTimeUtc(b, time);
            // "one" and "two" are both 3 bytes and have the same write time, so they count as
            // equal even though their contents differ.
            Assert.False(QuickDiff.IsDifferent(a, b));

            File.SetLastWriteTimeUtc(b, time.AddSeconds(2));
            // A write time 2 seconds later is enough to make them differ.
            Assert.True(QuickDiff.IsDifferent(a, b));

            File.WriteAllText(b, "three");
            File.SetLastWriteTimeUtc(b, time);
            // The write time matches again, but "three" is 5 bytes against 3, so the size alone
            // makes them differ.
            Assert.True(QuickDiff.IsDifferent(a, b));
        }

        [Fact]
        public void ExceptionLoggerAppendsToErrorLogBesideTheExe()
        {
            // A new GUID is used so that entries left in the shared log by earlier runs are not
            // counted.
            string marker = Guid.NewGuid().ToString();

            ExceptionLogger.Log(new InvalidOperationException(marker));
            ExceptionLogger.Log(new InvalidOperationException(marker));

            string log = File.ReadAllText(Path.Combine(Util.ApplicationDirectory, "error.log"));
            // Splitting on the marker gives one more piece than it has occurrences, so 2 means
            // that both calls appended.
            Assert.Equal(2, log.Split(new[] { marker }, StringSplitOptions.None).Length - 1);
        }
    }
}

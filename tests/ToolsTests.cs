using System;
using System.IO;
using Tools.Xml.Serialization;
using Xunit;

namespace Tests
{
    public class ToolsTests
    {
        public class Sample { public string Name { get; set; } public int Count { get; set; } }

        [Fact]
        public void Serialization_RoundTripsThroughAFile_AndAMissingFileGivesNull() {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // A non-ASCII name checks that the text survives the trip through the file.
            Serialization.Serialize(new Sample { Name = "Rohlík", Count = 3 }, typeof(Sample)).Save(path);
            var back = (Sample)Serialization.Deserialize(path, typeof(Sample));
            Assert.Equal("Rohlík", back.Name);
            Assert.Equal(3, back.Count);
            File.Delete(path);
            // Once the file is deleted, Deserialize returns null rather than throwing.
            Assert.Null(Serialization.Deserialize(path, typeof(Sample)));
        }
    }
}

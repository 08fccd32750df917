using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using GarteTix;
using Xunit;

namespace GarteTix.Tests
{
    public class DataModelTests
    {
        [Fact]
        public void SerieCountsAndNamesFollowItsConstituents()
        {
            var serie = new Serie();
            serie.constituents.Add(new Constituent(0, "protein", "%", true, false));
            serie.constituents.Add(new Constituent(1, "moisture", "%", true, false));
            Assert.Equal(2, serie.Nc);
            // Constituents joins the names with ", " in list order.
            Assert.Equal("protein, moisture", serie.Constituents);

            // Nc and Constituents are read from the list each time, so removing an entry updates
            // both at once.
            serie.constituents.RemoveAt(0);
            Assert.Equal(1, serie.Nc);
            Assert.Equal("moisture", serie.Constituents);
            // A series with no samples counts 0.
            Assert.Equal(0, serie.Ns);
        }

        [Fact]
        public void ProjectSurvivesABinaryRoundTripWithASeries()
        {
            var project = new Project { Name = "wheat", Mode = "ISIMode" };
            // 700 points from 1100 to 2498 give a step of 2, since 1100 + 699·2 = 2498.
            var serie = new Serie { Name = "calibration", Nw = 700, Sw = 1100, Ew = 2498 };
            serie.constituents.Add(new Constituent(0, "protein", "%", true, false, "dry basis"));
            project.series.Add(serie);
            project.defaults.Add(new Defaults { DecimalsResults = 3 });

            // BinaryFormatter needs every reachable type to be serializable. A field of a type
            // that is not marked [Serializable] makes Serialize throw SerializationException.
            var formatter = new BinaryFormatter();
            Project copy;
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, project);
                stream.Position = 0;
                copy = (Project)formatter.Deserialize(stream);
            }

            Assert.Equal("wheat", copy.Name);
            Assert.Equal("ISIMode", copy.Mode);
            Assert.Single(copy.series);
            Assert.Equal("calibration", copy.series[0].Name);
            Assert.Equal(700, copy.series[0].Nw);
            Assert.Equal(2498f, copy.series[0].Ew);
            Assert.Equal(1, copy.series[0].Nc);
            Assert.Equal("dry basis", copy.series[0].constituents[0].Annotation);
            Assert.Equal(3, copy.defaults[0].DecimalsResults);
            // Der2 is never set here, so its default length of 5 has to survive the round trip.
            Assert.Equal(5, copy.defaults[0].Der2.Length);
            // Assert.Empty throws on null, so the empty plsmodels list must come back as a list,
            // not null.
            Assert.Empty(copy.plsmodels);
        }
    }
}

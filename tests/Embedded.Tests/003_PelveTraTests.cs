/*
 * Tests a tag-location wrapper against a file-backed location server. Each test writes object
 * lines to a temp file and loads them, then checks the events, tag lists or tag configuration rows
 * the wrapper produces. Listen subscribes before Init, and a second Load after Init delivers the
 * update; the single expected event shows that only the second Load reports it. Objects of other
 * types never reach the wrapper's outputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelveTra;
using Ubisense;
using Xunit;
using ULocationEngine = Ubisense.ULocationEngine;

namespace Embedded.Tests
{
    public class PelveTraTests
    {
        /// <summary>
        /// Fields are id, type, x, y, z and a last value that reaches handlers as the error term,
        /// here 0.1.
        /// </summary>
        const string TagLine = "000-000-000-020, ULocationIntegration::Tag, 1.5, 2, 0.8, 0.1";

        // The server reads the lines from a file of its own; the cell is named after that file.
        static string Serve(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            LocationServer.Load(path);
            return path;
        }

        static List<object[]> Listen(GARSALIAUbisenseTagLocations locations)
        {
            var seen = new List<object[]>();
            // The event's time argument is not kept, so assertions compare text, id, position and
            // error only.
            locations.OnTagLocationChange += (text, id, x, y, z, t, err) => seen.Add(new object[] { text, id, x, y, z, err });
            return seen;
        }

        [Fact]
        public void InitReportsEachTagUpdate()
        {
            string path = Serve(TagLine);
            var locations = new GARSALIAUbisenseTagLocations();
            var seen = Listen(locations);
            Assert.True(locations.Init());
            LocationServer.Load(path);
            File.Delete(path);
            // The dashed id text arrives alongside its numeric form, 20.
            Assert.Equal(new object[] { "000-000-000-020", 20UL, 1.5, 2.0, 0.8, 0.1 }, Assert.Single(seen));
        }

        [Fact]
        public void NonTagObjectsAreDropped()
        {
            string path = Serve("7, ULocationIntegration::Person, 3, 3, 0", TagLine);
            var locations = new GARSALIAUbisenseTagLocations();
            var seen = Listen(locations);
            locations.Init();
            LocationServer.Load(path);
            File.Delete(path);
            Assert.Equal("000-000-000-020", Assert.Single(seen)[0]);
        }

        [Fact]
        public void RefreshTagsListsConfiguredTags()
        {
            // The file is deleted at once; the expected tags show that the loaded lines outlive
            // it. The numeric id 21 is listed as "000-000-000-021", padded to the same dashed form
            // as 20.
            File.Delete(Serve(TagLine, "21, ULocationIntegration::Tag, 4, 0.5, 1", "7, ULocationIntegration::Person, 3, 3, 0"));
            var locations = new GARSALIAUbisenseTagLocations();
            Assert.Equal(0, locations.GetNumberofActiveTags());
            locations.RefreshTags();
            Assert.Equal(2, locations.GetNumberofActiveTags());
            Assert.Equal(new[] { "000-000-000-020", "000-000-000-021" }, locations.GetActiveTags());
        }

        [Fact]
        public void ChangeAllTagsUpdateRateSetsEveryTag()
        {
            File.Delete(Serve(TagLine, "21, ULocationIntegration::Tag, 4, 0.5, 1"));
            Assert.True(new GARSALIAUbisenseTagLocations().ChangeAllTagsUpdateRate(2, 5, 1.5f));
            var schema = new ULocationEngine.TagConfiguration.Schema(true);
            using (var tx = schema.ReadTransaction())
            {
                var rows = ULocationEngine.TagConfiguration.TagHasParameters.tag_(tx).ToList();
                Assert.Equal(2, rows.Count);
                // Each tag's row carries the requested lower 2, upper 5 and threshold 1.5 with the
                // fixed filter name.
                Assert.All(rows, r => Assert.Equal(new object[] { (byte)2, (byte)5, 1.5f, "GARSALIA Global Filter" },
                    new object[] { r.qos_.lower_, r.qos_.upper_, r.qos_.threshold_, r.filter_ }));
            }
        }
    }
}

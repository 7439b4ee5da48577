/*
 * Tests WebApiContractResolver with a base URL, together with the Newtonsoft IP converters. Page
 * marks string, array and list members with AbsoluteUrl. The tests expect those members to be
 * written as absolute links against the base and read back relative, with blank entries dropped
 * and JSON-array text expanded, while the unmarked Plain stays as given. Host round-trips
 * IPAddress as a string and IPEndPoint as an Address/Port object, including null members.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Xunit;

namespace VelraTro.Json.Tests {
    public class ConverterTests {
        public class Page {
            [AbsoluteUrl]
            public string Cover { get; set; }
            [AbsoluteUrl]
            public string[] Gallery { get; set; }
            [AbsoluteUrl]
            public string Album { get; set; }
            [AbsoluteUrl]
            public List<string> Pics { get; set; }
            [AbsoluteUrl]
            public IList<string> Links { get; set; }
            public string Plain { get; set; }
        }

        public class Host {
            public IPAddress Ip { get; set; }
            public IPEndPoint Ep { get; set; }
        }

        /// <summary>
        /// Builds new settings on each call so every write and read uses a resolver bound to the
        /// given base. Null members are ignored, which is why Pics and Links are missing from the
        /// expected JSON.
        /// </summary>
        private static JsonSerializerSettings Links(string baseUrl) {
            return new JsonSerializerSettings { ContractResolver = new WebApiContractResolver(baseUrl), NullValueHandling = NullValueHandling.Ignore };
        }

        /// <summary>
        /// Host has no attributes and these settings have no resolver, so member names stay as
        /// declared (Ip, Ep).
        /// </summary>
        private static readonly JsonSerializerSettings Ip = new JsonSerializerSettings { Converters = { new IPAddressConverter(), new IPEndPointConverter() } };

        [Fact]
        public void LinksAreWrittenAbsoluteAndReadRelative() {
            // Trace: "x.png" under base .../static becomes .../static/x.png, and rooted
            // "/img/a.png" replaces the path to give .../img/a.png. The blank " " is dropped, and
            // Album's JSON-array text is written as a real array.
            var page = new Page { Cover = "x.png", Gallery = new[] { "/img/a.png", " ", "b.png" }, Album = "[\"c.png\"]", Plain = "x.png" };
            var json = JsonConvert.SerializeObject(page, Links("http://cdn.example.com/static"));
            Assert.Equal("{\"cover\":\"http://cdn.example.com/static/x.png\",\"gallery\":[\"http://cdn.example.com/img/a.png\",\"http://cdn.example.com/static/b.png\"],\"album\":[\"http://cdn.example.com/static/c.png\"],\"plain\":\"x.png\"}", json);

            // Reading strips the base again: values under it become relative (x.png, b.png), and
            // .../img/a.png, outside it, stays absolute. Album is a string member, so its array
            // comes back as JSON text.
            var read = JsonConvert.DeserializeObject<Page>(json, Links("http://cdn.example.com/static"));
            Assert.Equal("x.png", read.Cover);
            Assert.Equal(new[] { "http://cdn.example.com/img/a.png", "b.png" }, read.Gallery);
            Assert.Equal("[\"c.png\"]", read.Album);
        }

        [Fact]
        public void LinksAreReadIntoInterfaces() {
            // Links is declared as IList<string>, so the read must build a concrete list; the
            // empty entry is dropped and the entry under the base is shortened to a.png.
            var read = JsonConvert.DeserializeObject<Page>("{\"links\":[\"http://cdn.example.com/static/a.png\",\"\",\"b.png\"]}", Links("http://cdn.example.com/static"));
            Assert.Equal(new[] { "a.png", "b.png" }, read.Links);
        }

        [Fact]
        public void LinksStayUnchangedWithBlankBase() {
            // With a whitespace base, Cover keeps its absolute URL unchanged, and Pics, given a
            // string that holds a JSON array, receives the array's items.
            var read = JsonConvert.DeserializeObject<Page>("{\"cover\":\"http://cdn.example.com/x.png\",\"pics\":\"[\\\"a.png\\\",\\\"b.png\\\"]\"}", Links(" "));
            Assert.Equal("http://cdn.example.com/x.png", read.Cover);
            Assert.Equal(new[] { "a.png", "b.png" }, read.Pics);
        }

        [Fact]
        public void IpValuesAreWrittenAsTextAndReadBack() {
            // The IPv6 loopback shows the address written as IPAddress's own text ("::1"), with
            // Port as a separate number.
            var host = new Host { Ip = IPAddress.Parse("10.1.2.3"), Ep = new IPEndPoint(IPAddress.Parse("::1"), 8080) };
            var json = JsonConvert.SerializeObject(host, Ip);
            Assert.Equal("{\"Ip\":\"10.1.2.3\",\"Ep\":{\"Address\":\"::1\",\"Port\":8080}}", json);

            var read = JsonConvert.DeserializeObject<Host>(json, Ip);
            // IPAddress and IPEndPoint compare by value, so these asserts check the round trip
            // rather than reference identity.
            Assert.Equal(host.Ip, read.Ip);
            Assert.Equal(host.Ep, read.Ep);
        }

        [Fact]
        public void IpValuesFromFrameworkFieldsAndNullsRoundTrip() {
            var host = new Host { Ip = IPAddress.Any, Ep = new IPEndPoint(IPAddress.Loopback, 80) };
            var json = JsonConvert.SerializeObject(host, Ip);
            Assert.Equal("{\"Ip\":\"0.0.0.0\",\"Ep\":{\"Address\":\"127.0.0.1\",\"Port\":80}}", json);
            Assert.Equal(host.Ep, JsonConvert.DeserializeObject<Host>(json, Ip).Ep);

            // A Host with both members null is written and read back, and the asserts require null
            // to come back as null.
            var empty = JsonConvert.DeserializeObject<Host>(JsonConvert.SerializeObject(new Host(), Ip), Ip);
            Assert.Null(empty.Ip);
            Assert.Null(empty.Ep);
        }
    }
}

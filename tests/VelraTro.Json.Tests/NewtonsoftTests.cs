/*
 * Tests the three shared Newtonsoft settings in Constant. WebApiSerializerSettings is expected to
 * write camel-cased names, longs and ulongs as text, and dates as Unix-millisecond text. It is
 * also expected to read loosely: any name casing, numbers or strings, hex text, yes/Y booleans,
 * and unreadable dates as the SQL minimum. OrderSerializerSettings sorts members and drops
 * OrderIgnore ones, while CacheSerializerSettings keeps declaration order and omits defaults.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using VelraTro.Json;
using Xunit;

namespace VelraTro.Json.Tests {
    public class NewtonsoftTests {
        public class Order {
            public long Id { get; set; }
            public DateTime Created { get; set; }
            public bool Active { get; set; }
            public DateTimeOffset When { get; set; }
            public DateTimeOffset? Until { get; set; }
            public ulong Big { get; set; }
        }

        /// <summary>
        /// Declared out of alphabetical order so the expected output proves the sort; Zero stays 0
        /// and is expected to be left out.
        /// </summary>
        public class Sorted {
            public string Zulu { get; set; }
            public string Alpha { get; set; }
            [JsonProperty(Order = 0)]
            public string Mike { get; set; }
            public long Id { get; set; }
            public int Zero { get; set; }
            [OrderIgnore]
            public string Plain { get; set; }
            [OrderIgnore, JsonProperty("Hidden")]
            public string Hidden { get; set; }
        }

        /// <summary>
        /// Checks that OrderIgnore also removes a member that DataMember gives a name.
        /// </summary>
        [DataContract]
        public class Contract {
            [DataMember(Name = "Shown")]
            public string A { get; set; }
            [DataMember(Name = "Masked"), OrderIgnore]
            public string B { get; set; }
        }

        public class CacheItem {
            public string Name { get; set; }
            public long Id { get; set; }
            public int Zero { get; set; }
            public string Empty { get; set; }
            public DateTime Created { get; set; }
        }

        /// <summary>
        /// 2024-01-02T03:04:05Z is 1704164645 seconds after the Unix epoch, hence 1704164645000 in
        /// the millisecond asserts.
        /// </summary>
        private static readonly DateTime Utc = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        /// <summary>
        /// Shared reader, so every tolerant-read test goes through the web settings.
        /// </summary>
        private static Order Read(string json) {
            return JsonConvert.DeserializeObject<Order>(json, Constant.WebApiSerializerSettings);
        }

        [Fact]
        public void WebApiSettingsWriteTextAndReadTolerantly() {
            // Id is 2^53 + 1; written as text it keeps every digit even for a reader that turns
            // JSON numbers into doubles, and Big checks the full ulong range.
            var order = new Order { Id = 9007199254740993, Created = Utc, Active = true, When = Utc, Big = ulong.MaxValue };
            var json = JsonConvert.SerializeObject(order, Constant.WebApiSerializerSettings);
            // Until is null yet still written, so these settings keep null members.
            Assert.Equal("{\"id\":\"9007199254740993\",\"created\":\"1704164645000\",\"active\":true,\"when\":\"1704164645000\",\"until\":null,\"big\":\"18446744073709551615\"}", json);

            var back = Read(json);
            Assert.Equal(1704164645000, back.When.ToUnixTimeMilliseconds());
            Assert.Equal(ulong.MaxValue, back.Big);

            // Upper-case and Pascal-case keys still bind, "1000" is taken as Unix milliseconds,
            // and "Y" counts as true.
            var read = Read("{\"ID\":\"123\",\"Created\":\"1000\",\"active\":\"Y\"}");
            Assert.Equal(123, read.Id);
            // Dates read from milliseconds come back as local time, so the expectation goes
            // through LocalDateTime and passes in any time zone.
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(1000).LocalDateTime, read.Created);
            Assert.True(read.Active);
        }

        [Theory]
        [InlineData("null", 0)]
        [InlineData("\" \"", 0)]
        [InlineData("\"5\"", 5)]
        [InlineData("\"ff\"", 255)]
        [InlineData("12.5", 12)]
        public void WebApiSettingsReadLongsAndULongs(string json, long expected) {
            // Each input must give the same value as a long and as a ulong: "ff" is hex 255, and
            // the number 12.5 is cut to 12.
            Assert.Equal(expected, Read("{\"id\":" + json + "}").Id);
            Assert.Equal((ulong)expected, Read("{\"big\":" + json + "}").Big);
        }

        [Fact]
        public void WebApiSettingsWriteAndReadNegativeNumbersInAnyCulture() {
            var culture = CultureInfo.CurrentCulture;
            // sv-SE is made current so that any formatting or parsing that used the current
            // culture instead of an invariant one could show up; finally restores the previous
            // culture.
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            try {
                // 1960-01-01 UTC is 3653 days before the epoch: 3653 × 86,400,000 =
                // 315,619,200,000 ms, hence the negative text.
                var json = JsonConvert.SerializeObject(new Order { Id = -12, Created = new DateTime(1960, 1, 1, 0, 0, 0, DateTimeKind.Utc) }, Constant.WebApiSerializerSettings);
                Assert.StartsWith("{\"id\":\"-12\",\"created\":\"-315619200000\"", json);
                Assert.Equal(-12, Read(json).Id);
                Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(-315619200000).LocalDateTime, Read(json).Created);
            } finally {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("1704164645000")]
        [InlineData("\"1704164645000\"")]
        [InlineData("\"2024-01-02T03:04:05Z\"")]
        public void WebApiSettingsReadDateTimeOffsets(string json) {
            // The same value feeds both the plain and the nullable member. A bare number, a
            // numeric string and an ISO 8601 string must all reach the same instant.
            var read = Read("{\"when\":" + json + ",\"until\":" + json + "}");
            Assert.Equal(1704164645000, read.When.ToUnixTimeMilliseconds());
            Assert.Equal(1704164645000, read.Until.Value.ToUnixTimeMilliseconds());
        }

        [Theory]
        [InlineData("\" \"")]
        [InlineData("\"not a date\"")]
        public void WebApiSettingsReadUnreadableDatesAsSqlMinimum(string json) {
            // Blank or unparsable date text does not throw; it yields SqlDateTime.MinValue.
            Assert.Equal(SqlDateTime.MinValue.Value, Read("{\"created\":" + json + "}").Created);
        }

        [Theory]
        [InlineData("\"yes\"", true)]
        [InlineData("2", false)]
        [InlineData("null", false)]
        public void WebApiSettingsReadBooleans(string json, bool expected) {
            // Here the number 2 reads as false, unlike the System.Text.Json options, where it
            // reads as true.
            Assert.Equal(expected, Read("{\"active\":" + json + "}").Active);
        }

        [Fact]
        public void OrderSettingsSortAndLeaveOutIgnoredMembers() {
            var sorted = new Sorted { Zulu = "z", Alpha = "a", Mike = "m", Id = 9007199254740993, Plain = "p", Hidden = "h" };
            // Expected: Mike (Order = 0) first, then the rest by name. Zero at its default and
            // both OrderIgnore members are left out, and id stays a JSON number.
            Assert.Equal("{\"mike\":\"m\",\"alpha\":\"a\",\"id\":9007199254740993,\"zulu\":\"z\"}", JsonConvert.SerializeObject(sorted, Constant.OrderSerializerSettings));

            var contract = new Contract { A = "a", B = "b" };
            // B has a DataMember name, but OrderIgnore still removes it.
            Assert.Equal("{\"Shown\":\"a\"}", JsonConvert.SerializeObject(contract, Constant.OrderSerializerSettings));
        }

        [Fact]
        public void CacheSettingsKeepDeclarationOrderAndLeaveOutDefaults() {
            var item = new CacheItem { Name = "n", Id = 9007199254740993, Created = Utc };
            // Members keep declaration order, Zero and the null Empty are omitted, id stays a
            // number, and Created is still Unix-millisecond text.
            Assert.Equal("{\"name\":\"n\",\"id\":9007199254740993,\"created\":\"1704164645000\"}", JsonConvert.SerializeObject(item, Constant.CacheSerializerSettings));
        }
    }
}

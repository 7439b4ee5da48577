/*
 * Tests the System.Text.Json options in Constant, largely against the same expectations as the
 * Newtonsoft settings. The web options should write camel-case names, longs as strings and
 * DateTime as Unix-millisecond text, and read names case-insensitively from numbers or strings.
 * The cache options keep numbers as numbers, write DateTime as ISO 8601, and omit null and
 * read-only members.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text.Json;

using VelraTro.Json;
using Xunit;

namespace VelraTro.Json.Tests {
    public class SystemTextJsonTests {
        public class Order {
            public long Id { get; set; }
            public DateTime Created { get; set; }
            public bool Active { get; set; }
        }

        public class CacheItem {
            public long Id { get; set; }
            public string Name { get; set; }
            public DateTime Created { get; set; }
            /// <summary>
            /// A get-only property, which the cache options are expected to leave out.
            /// </summary>
            public string Label => "read-only";
        }

        private static readonly DateTime Utc = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        [Fact]
        public void WebApiOptionsWriteTextAndReadTolerantly() {
            var order = new Order { Id = 9007199254740993, Created = Utc, Active = true };
            // This is the same text the Newtonsoft web settings give for these members, so both
            // libraries produce interchangeable JSON.
            Assert.Equal("{\"id\":\"9007199254740993\",\"created\":\"1704164645000\",\"active\":true}", JsonSerializer.Serialize(order, Constant.WebApiSerializerOptions));

            // ID and Created bind despite their casing, "1000" is read as milliseconds, and "Y"
            // reads as true.
            var read = JsonSerializer.Deserialize<Order>("{\"ID\":\"123\",\"Created\":\"1000\",\"active\":\"Y\"}", Constant.WebApiSerializerOptions);
            Assert.Equal(123, read.Id);
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(1000).LocalDateTime, read.Created);
            Assert.True(read.Active);
        }

        [Theory]
        [InlineData("null", 0)]
        [InlineData("\" \"", 0)]
        [InlineData("42", 42)]
        [InlineData("\"-12\"", -12)]
        [InlineData("\"ff\"", 255)]
        public void WebApiOptionsReadLongs(string json, long expected) {
            // Covers each LongConverter path: null and blank give 0, a JSON number is read
            // directly, "-12" passes the signed-digit pattern, and "ff" falls to base 16.
            Assert.Equal(expected, JsonSerializer.Deserialize<Order>("{\"id\":" + json + "}", Constant.WebApiSerializerOptions).Id);
        }

        [Fact]
        public void WebApiOptionsRejectTextThatIsNoNumber() {
            // Text that is neither signed digits nor hex makes the base-16 parse throw, and the
            // FormatException reaches the caller as that exact type.
            Assert.Throws<FormatException>(() => JsonSerializer.Deserialize<Order>("{\"id\":\"xyz\"}", Constant.WebApiSerializerOptions));
        }

        [Theory]
        [InlineData("\"yes\"", true)]
        [InlineData("\"no\"", false)]
        [InlineData("2", true)]
        [InlineData("null", false)]
        public void WebApiOptionsReadBooleans(string json, bool expected) {
            // Unlike the Newtonsoft settings, the number 2 reads as true here, and "no" reads as
            // false.
            Assert.Equal(expected, JsonSerializer.Deserialize<Order>("{\"active\":" + json + "}", Constant.WebApiSerializerOptions).Active);
        }

        [Fact]
        public void WebApiOptionsReadDates() {
            // Blank date text gives SqlDateTime.MinValue, and a bare JSON number is taken as Unix
            // milliseconds and returned as local time.
            Assert.Equal(SqlDateTime.MinValue.Value, JsonSerializer.Deserialize<Order>("{\"created\":\" \"}", Constant.WebApiSerializerOptions).Created);
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(1000).LocalDateTime, JsonSerializer.Deserialize<Order>("{\"created\":1000}", Constant.WebApiSerializerOptions).Created);
        }

        [Fact]
        public void WebApiOptionsWriteAndReadNegativeNumbersInAnyCulture() {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            try {
                var json = JsonSerializer.Serialize(new Order { Id = -12, Created = new DateTime(1960, 1, 1, 0, 0, 0, DateTimeKind.Utc) }, Constant.WebApiSerializerOptions);
                // The whole text is compared here, so active, left false, must follow the two
                // numeric strings as a plain boolean.
                Assert.Equal("{\"id\":\"-12\",\"created\":\"-315619200000\",\"active\":false}", json);
                Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(-315619200000).LocalDateTime, JsonSerializer.Deserialize<Order>(json, Constant.WebApiSerializerOptions).Created);
            } finally {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CacheOptionsLeaveOutNullAndReadOnlyMembers() {
            var item = new CacheItem { Id = 9007199254740993, Created = Utc };
            // Name is null and Label is read-only, so neither is written; id stays a JSON number,
            // and Created uses ISO 8601 with a Z suffix instead of milliseconds.
            Assert.Equal("{\"id\":9007199254740993,\"created\":\"2024-01-02T03:04:05Z\"}", JsonSerializer.Serialize(item, Constant.CacheSerializerOptions));
        }
    }
}

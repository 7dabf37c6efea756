using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Core.Mes.Common.Tests
{
    /// <summary>
    /// Jobs 4 to 8: Utility's serialization, compression and stream reading.
    /// </summary>
    public class UtilityTests
    {
        /// <summary>
        /// Job 4: a DataSet comes back with its tables, columns and rows.
        /// </summary>
        [Fact]
        public void SerializeDataSet_RoundTrips()
        {
            DataSet ds = new DataSet("Lot");
            DataTable table = ds.Tables.Add("Wafer");
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(1, "W-01");
            table.Rows.Add(2, "W-02");

            DataTable copy = Utility.ReSerializable(Utility.SerializeDataSet(ds)).Tables["Wafer"];

            Assert.Equal(typeof(int), copy.Columns["Id"].DataType);
            Assert.Equal(2, copy.Rows.Count);
            Assert.Equal(2, copy.Rows[1]["Id"]);
            Assert.Equal("W-02", copy.Rows[1]["Name"]);
        }

        /// <summary>
        /// Job 5: a serializable object comes back equal.
        /// </summary>
        [Fact]
        public void SerializeObject_RoundTrips()
        {
            List<string> value = new List<string> { "L-01", "L-02" };
            Assert.Equal(value, (List<string>)Utility.ReSerializeObject(Utility.SerializeObject(value)));
        }

        /// <summary>
        /// Job 6: the compressed form is gzip over the binary form, and comes back equal.
        /// </summary>
        [Fact]
        public void SerializeAndCompressObject_RoundTrips()
        {
            List<string> value = new List<string> { "L-01", "L-02" };
            byte[] compressed = Utility.SerializeAndCompressObject(value);

            Assert.Equal(Utility.SerializeObject(value), Utility.Decompress(compressed));
            Assert.Equal(value, (List<string>)Utility.ReSerializeCompressedObject(compressed));
        }

        /// <summary>
        /// Job 7: bytes longer than one read of Decompress come back whole.
        /// </summary>
        [Fact]
        public void CompressBytes_RoundTrips()
        {
            byte[] data = Enumerable.Range(0, 10000).Select(i => (byte)(i % 7)).ToArray();
            byte[] compressed = Utility.CompressBytes(data);

            Assert.Equal(new byte[] { 0x1f, 0x8b }, compressed.Take(2));
            Assert.Equal(data, Utility.Decompress(compressed));
        }

        /// <summary>
        /// Job 8: the stream fills the buffer, at most its length.
        /// </summary>
        [Fact]
        public void ReadAllBytesFromStream_ReadsAtMostBufferLength()
        {
            byte[] data = Enumerable.Range(0, 250).Select(i => (byte)i).ToArray();

            byte[] large = new byte[300];
            Assert.Equal(250, Utility.ReadAllBytesFromStream(new MemoryStream(data), large));
            Assert.Equal(data, large.Take(250));

            byte[] small = new byte[200];
            Assert.Equal(200, Utility.ReadAllBytesFromStream(new MemoryStream(data), small));
            Assert.Equal(data.Take(200), small);
        }
    }
}

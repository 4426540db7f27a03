/*
 * xUnit tests of the DTSLIB utilities: byte conversion round trips and byte order, XML save and
 * recall of XmlDictionary, the CSV report of StopWatchQueue, the contents of the enum drop-downs,
 * and the joining, waiting, null policies and flushing of SecureQueue. Tests that touch files use
 * the working directory. The timing test deletes its report after reading it, and the null policy
 * test deletes APILog.txt first so that it reads only its own log lines.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using RALMEDEX.DAS.Concepts.Test.Module.Channel.Sensor;
using RALMEDEX.DASLib.Utility;
using Xunit;

namespace RALMEDEX.DASLib.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void ByteConvertorWritesBigEndianAndReadsBack()
        {
            // The most significant byte is expected first, i.e. big-endian order.
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, ByteConvertor.ToByteArray((UInt32)0x12345678));

            Int16 i16;
            // Each pair writes a value and reads it back from offset 0; the negative values check
            // that the sign is kept.
            ByteConvertor.Convert(ByteConvertor.ToByteArray((Int16)(-1234)), 0, out i16);
            Assert.Equal(-1234, i16);
            Int32 i32;
            ByteConvertor.Convert(ByteConvertor.ToByteArray(-123456789), 0, out i32);
            Assert.Equal(-123456789, i32);
            Int64 i64;
            ByteConvertor.Convert(ByteConvertor.ToByteArray(-1234567890123L), 0, out i64);
            Assert.Equal(-1234567890123L, i64);
            UInt64 u64;
            ByteConvertor.Convert(ByteConvertor.ToByteArray(0xFEDCBA9876543210UL), 0, out u64);
            Assert.Equal(0xFEDCBA9876543210UL, u64);
            double d;
            ByteConvertor.Convert(ByteConvertor.ToByteArray(-2.5), 0, out d);
            Assert.Equal(-2.5, d);

            // Two extra bytes follow the encoded string, and the string must still come back as
            // "abc", so Convert must not read those trailing bytes into it.
            byte[] bytes = ByteConvertor.ToByteArray("abc").Concat(new byte[] { 0x41, 0x42 }).ToArray();
            string s;
            ByteConvertor.Convert(bytes, 0, out s);
            Assert.Equal("abc", s);
        }

        /// <summary>
        /// Round-trips through a string in memory, so no file is written.
        /// </summary>
        private static XmlDictionary SaveAndRecall(XmlDictionary saved)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(XmlDictionary));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, saved);
            return (XmlDictionary)serializer.Deserialize(new StringReader(writer.ToString()));
        }

        [Fact]
        public void XmlDictionaryIsSavedAndRecalled()
        {
            XmlDictionary saved = new XmlDictionary();
            saved.Dictionary.Add("Name", "Sled 4");
            saved.Dictionary.Add("Channels", 32);
            saved.Dictionary.Add("Rate", 10000.5);
            saved.Dictionary.Add("Armed", true);

            XmlDictionary recalled = SaveAndRecall(saved);

            // Both sides are ordered by key, because the enumeration order of a dictionary is not
            // something the comparison can rely on.
            Assert.Equal(saved.Dictionary.OrderBy(e => e.Key), recalled.Dictionary.OrderBy(e => e.Key));
            // Compares the runtime type for each key, so 32 must come back as Int32 and true as
            // Boolean, not as strings.
            Assert.Equal(saved.Dictionary.Values.Select(v => v.GetType()), saved.Dictionary.Keys.Select(k => recalled.Dictionary[k].GetType()));
            Assert.Empty(SaveAndRecall(new XmlDictionary()).Dictionary);
        }

        [Fact]
        public void StopWatchQueueWritesItsReport()
        {
            // A watch with no entries is expected to write no file at all.
            StopWatchQueue empty = new StopWatchQueue("EmptyWatch");
            empty.DumpData();
            Assert.Empty(Directory.GetFiles(".", "EmptyWatch*.csv"));

            StopWatchQueue watch = new StopWatchQueue("TestWatch");
            for (int i = 0; i < 3; i++)
            {
                watch.Start();
                // Sleeps of 5, 10 and 15 ms give lower bounds for the first and third times, which
                // the test reads as milliseconds.
                Thread.Sleep(5 * (i + 1));
                watch.Stop();
            }
            watch.DumpData();

            string file = Directory.GetFiles(".", "TestWatch*.csv").Single();
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Equal("The StopWatchQueue contains 3 entries", lines[0]);
            double[] times = lines.Skip(3).Select(l => double.Parse(l.Split(',')[1], CultureInfo.CurrentCulture)).ToArray();
            Assert.Equal(3, times.Length);
            Assert.True(times[0] >= 5 && times[2] >= 15);
            // The statistics line is read as space-separated name=value pairs in the order max,
            // min, average, standard deviation.
            double[] stats = lines[1].Split(' ').Select(p => double.Parse(p.Split('=')[1], CultureInfo.CurrentCulture)).ToArray();
            double average = times.Average();
            // Population standard deviation, dividing by n: for times 5, 10 and 15 the average is
            // 10, the variance is (25+0+25)/3 ≈ 16.67, and the deviation is ≈ 4.08.
            double stdDev = Math.Sqrt(times.Sum(t => (t - average) * (t - average)) / times.Length);
            // Compared to six decimal places.
            Assert.Equal(times.Max(), stats[0], 6);
            Assert.Equal(times.Min(), stats[1], 6);
            Assert.Equal(average, stats[2], 6);
            Assert.Equal(stdDev, stats[3], 6);
        }

        [Fact]
        public void EnumDropDownsListTheValuesOfTheirEnum()
        {
            Assert.Equal(new object[] { ShuntModeType.None, ShuntModeType.Emulation, ShuntModeType.Resistor },
                new EnumShuntMode().Items.Cast<object>());
            // Only values for which the filter returns true are kept, in enum order, so HalfBridge
            // is missing.
            Assert.Equal(new object[] { BridgeType.FullBridge, BridgeType.QuarterBridge },
                new EnumBridgeType(value => value != BridgeType.HalfBridge).Items.Cast<object>());
        }

        [Fact]
        public void SecureQueueJoinsArraysEnqueuedFromAnotherThread()
        {
            SecureQueue<byte> queue = new SecureQueue<byte>(SecureQueue<byte>.NullPolicy.DenyNull, "Joined");
            // The handle is taken before any data arrives, so the test can check later that it was
            // reset.
            WaitHandle dataReady = queue.QueueWaitHandle;
            Thread producer = new Thread(() =>
            {
                queue.Enqueue(new byte[] { 1, 2 });
                queue.Enqueue(new byte[] { 3 });
            });
            producer.Start();
            // Waits at most 5 seconds for the producer's data.
            Assert.True(queue.WaitForData(5000));
            producer.Join();

            Assert.Equal(new byte[] { 1, 2, 3 }, queue.Dequeue(true));
            Assert.True(queue.IsEmpty());
            // After the queue is emptied, the handle must no longer be signaled.
            Assert.False(dataReady.WaitOne(0));
        }

        [Fact]
        public void SecureQueueAppliesItsNullPolicyAndFlushes()
        {
            File.Delete("APILog.txt");
            SecureQueue<byte> deny = new SecureQueue<byte>(SecureQueue<byte>.NullPolicy.DenyNull, "DenyQueue");
            // Under DenyNull an empty array is refused just like null, and the refusal must appear
            // in APILog.txt with the queue's name.
            ArgumentException error = Assert.Throws<ArgumentException>(() => deny.Enqueue(new byte[0]));
            Assert.Equal("The queue does not accept a null or empty array.", error.Message);
            Assert.Contains(File.ReadAllLines("APILog.txt"), line => line.Contains("queue(DenyQueue)"));

            SecureQueue<byte> skip = new SecureQueue<byte>(SecureQueue<byte>.NullPolicy.SkipNull, "SkipQueue");
            // Under SkipNull a null is dropped without signaling, so WaitForData(0) returns false
            // at once.
            skip.Enqueue(null);
            Assert.False(skip.WaitForData(0));
            Assert.True(skip.IsEmpty());

            skip.Enqueue(new byte[] { 7 });
            WaitHandle dataReady = skip.QueueWaitHandle;
            // Flush must empty the queue and reset the handle; a later Dequeue(false) then returns
            // an empty array.
            skip.Flush();
            Assert.True(skip.IsEmpty());
            Assert.False(dataReady.WaitOne(0));
            Assert.Empty(skip.Dequeue(false));

            SecureQueue<byte> allow = new SecureQueue<byte>(SecureQueue<byte>.NullPolicy.AllowNull, "AllowQueue");
            // Under AllowNull the null is accepted, yet the dequeued result holds only the bytes
            // of the real array.
            allow.Enqueue(null);
            allow.Enqueue(new byte[] { 7 });
            Assert.Equal(new byte[] { 7 }, allow.Dequeue(false));
        }
    }
}

/*
 * Gathers small helpers for the DAS library: an XML-serializable dictionary holder, a timing
 * recorder, typed enum dropdowns, a thread-safe array queue and big-endian byte conversion.
 * StopWatchQueue collects one tick count per Start/Stop pair; DumpData turns them into
 * milliseconds, summarizes them with Utility.CalculateStdDev and writes a CSV file. SecureQueue
 * lets producers Enqueue copies of arrays under a lock and signals a ManualResetEvent; consumers
 * wait on that event, then Dequeue drains everything into one concatenated array. ByteConvertor's
 * Convert and ToByteArray overloads mirror each other for integers and null-terminated strings, so
 * bytes written by one read back through the other (for characters below 256).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
#pragma warning disable 1591

using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using RALMEDEX.DAS.Concepts.Test;
using RALMEDEX.DAS.Concepts.Test.Module;
using RALMEDEX.DAS.Concepts.Test.Module.Channel.Sensor;
using RALMEDEX.DASLib.DASResource;
using RALMEDEX.Utilities;
using RALMEDEX.Utilities.Logging;
using System.Diagnostics.Contracts;
using System.Net.NetworkInformation;

namespace RALMEDEX.DASLib.Utility
{
    ///<summary>
    /// Used to Serialize and Deserialize a dictionary collection
    /// 
    /// To save:
    ///   collection = MyDictionary.Dictionary;
    ///
    /// To Recall:
    ///    XmlDictionary CurDict = new XmlDictionary()
    ///    CurDict.Dictionary = new SerializableDictionary<... ,....>;
    ///    MyDictionary.Dictionary  = CurDict.Dictionary;
    /// </summary>

    public class XmlDictionary
    {
        /// <summary>
        /// Starts as an empty dictionary, so the getter returns a usable instance until a caller
        /// assigns another one; the setter replaces the reference rather than merging entries.
        /// </summary>
        private SerializableDictionary<string, object> _sd = new SerializableDictionary<string, object>();
        public XmlDictionary()
        {
        }
        public SerializableDictionary<string, object> Dictionary
        {
            get { return _sd; }
            set { _sd = value; }
        }
    }

    public static class Utility
    {
        /// <summary>
        /// The population standard deviation of the values (0 for a single value)
        /// </summary>
        public static double CalculateStdDev(double[] values)
        {
            // Divides by the count, not count minus one: for {2, 4} the mean is 3, the squared
            // deviations are 1 and 1, their mean is 1, so the result is 1. An empty array makes
            // Average throw InvalidOperationException.
            double average = values.Average();
            return Math.Sqrt(values.Average(v => (v - average) * (v - average)));
        }
    }

    /// <summary>
    /// Records durations for later analysis: Start resumes the stopwatch, and Stop stores its
    /// elapsed ticks and then resets it, so each Start/Stop pair yields one sample; Stop without a
    /// preceding Start stores 0.
    /// </summary>
    public class StopWatchQueue
    {
        readonly Stopwatch stopWatch;
        readonly Queue<long> watchQueue;
        readonly string name;

        public StopWatchQueue(string _name)
        {
            this.stopWatch = new Stopwatch();
            // 5000 is only the initial capacity; the queue grows past it as more samples arrive.
            this.watchQueue = new Queue<long>(5000);
            this.name = _name;
        }

        /// <summary>
        /// When the object is finalized, any samples still queued are written out through DumpData.
        /// </summary>
        ~StopWatchQueue()
        {
            DumpData();
        }

        public void DumpData()
        {
            // Nothing is written, and no file is created, when there are no samples.
            if (this.watchQueue.Count == 0)
            {
                return;
            }
            double[] times = new double[this.watchQueue.Count];
            for (int i = 0; i < times.Length; i++)
            {
                // Dequeueing drains the queue, so a later call writes only samples recorded since
                // this one. Ticks become milliseconds: with a Frequency of 10,000,000, 25,000
                // ticks give 2.5 ms.
                times[i] = System.Convert.ToDouble(this.watchQueue.Dequeue()) / Stopwatch.Frequency * 1000;//milliseconds
            }
            double maxTime = times.Max();
            double minTime = times.Min();
            double aveTime = times.Average();
            double stDevTime = Utility.CalculateStdDev(times);
            // The file name is the name plus the current time as a Windows file time, relative to
            // the working directory; false means an existing file of that name is overwritten.
            using (StreamWriter log = new StreamWriter(name + DateTime.Now.ToFileTime().ToString() + ".csv", false))
            {
                log.WriteLine("The StopWatchQueue contains {0} entries", times.Length);
                log.WriteLine("Max={0} Min={1} Average={2} StdDev={3}", maxTime, minTime, aveTime, stDevTime);
                log.WriteLine("All values in milli seconds");
                for (int j = 0; j < times.Length; j++)
                {
                    log.WriteLine("{0},{1}", j, times[j]);
                }
            }
        }

        public void Start()
        {
            stopWatch.Start();
        }

        public void Stop()
        {
            // ElapsedTicks is read before Reset; Reset also stops the watch, so the next sample
            // starts from zero only once Start is called.
            watchQueue.Enqueue(stopWatch.ElapsedTicks);
            stopWatch.Reset();
        }
    }

    /// <summary>
    /// Binds EnumDropDown to ShuntModeType; the parameterless constructor passes null as the
    /// filter, and the other forwards the caller's Filter delegate. The next four classes follow
    /// the same pattern for their own enum types.
    /// </summary>
    public class EnumShuntMode : EnumDropDown<ShuntModeType>
    {
        public EnumShuntMode()
            : base(null)
        {
        }
        public EnumShuntMode(EnumDropDown<ShuntModeType>.Filter filterMethod)
            : base(filterMethod)
        {
        }

    }

    public class EnumZeroMethod : EnumDropDown<ZeroMethodType>
    {
        public EnumZeroMethod()
            : base(null)
        {
        }
        public EnumZeroMethod(EnumDropDown<ZeroMethodType>.Filter filterMethod)
            : base(filterMethod)
        {
        }

    }

    public class EnumExcitation : EnumDropDown<ExcitationVoltageOption>
    {
        public EnumExcitation()
            : base(null)
        {
        }
        public EnumExcitation(EnumDropDown<ExcitationVoltageOption>.Filter filterMethod)
            : base(filterMethod)
        {
        }

    }

    public class EnumBridgeType : EnumDropDown<BridgeType>
    {
        public EnumBridgeType()
            : base(null)
        {
        }
        public EnumBridgeType(EnumDropDown<BridgeType>.Filter filterMethod)
            : base(filterMethod)
        {
        }
    }

    public class EnumRecordingMode : EnumDropDown<RecordingMode>
    {
        public EnumRecordingMode()
            : base(null)
        {
        }
        public EnumRecordingMode(EnumDropDown<RecordingMode>.Filter filterMethod)
            : base(filterMethod)
        {
        }
    }

    /// <summary>
    /// Thread-safe queue of arrays; Dequeue returns all queued arrays joined into one.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SecureQueue<T> : IDisposable where T : new()
    {
        /// <summary>
        /// Chooses how Enqueue treats a null or zero-length array: DenyNull throws, SkipNull drops
        /// it without signalling, AllowNull stores an empty array and signals.
        /// </summary>
        public enum NullPolicy { DenyNull, SkipNull, AllowNull };

        /// <summary>
        /// Holds the copies of enqueued arrays; Enqueue, Dequeue and Flush read and change it only
        /// while holding _ByteQueueLock.
        /// </summary>
        protected Queue<T[]> _ByteQueue;
        protected object _ByteQueueLock;
        /// <summary>
        /// Set by Enqueue and cleared by Dequeue, Flush and ResetEvent; being manual-reset, it
        /// stays set for any number of waiters until one of those clears it.
        /// </summary>
        protected ManualResetEvent _ByteQueueEvent;

        protected NullPolicy _NullPolicy;
        protected string Name;
        /// <summary>
        /// Started in the constructor; its tick count time-stamps the text GetCaller builds.
        /// </summary>
        protected Stopwatch st;

        public SecureQueue(NullPolicy policy, string _name)
        {
            st = new Stopwatch();
            st.Start();
            _ByteQueue = new Queue<T[]>();
            _ByteQueueLock = new object();
            _ByteQueueEvent = new ManualResetEvent(false);
            _NullPolicy = policy;
            Name = _name;
        }

        /// <summary>
        /// Clears the signal only; queued arrays stay, so a waiter can block while data is still
        /// waiting.
        /// </summary>
        public void ResetEvent()
        {
            _ByteQueueEvent.Reset();
        }

        private string GetCaller()
        {
            // Frame 2 skips GetCaller and the queue method that called it, so the text names the
            // code that called into the queue. The line number may be 0 when no symbol information
            // is present.
            StackFrame sfCallFrame = new StackFrame(2, true);
            System.Reflection.MethodBase mbCallMethod = sfCallFrame.GetMethod();

            string retValue = string.Format("{0}.{1} Name: {2} Thread: {3} Line: {4} at {5}",
                mbCallMethod.DeclaringType.Name, mbCallMethod.Name, Name, Thread.CurrentThread.ManagedThreadId,
                sfCallFrame.GetFileLineNumber(), st.ElapsedTicks);
            return retValue;

        }

        public void Enqueue(T[] newData)
        {
            try
            {
                lock (_ByteQueueLock)
                {
                    // Null and zero-length arrays are treated the same by the policy check.
                    if (newData == null || newData.Length == 0)
                    {
                        if (_NullPolicy == NullPolicy.DenyNull)
                        {
                            // Thrown inside the try, so the catch below logs it before it reaches
                            // the caller.
                            throw new ArgumentException(Strings.SecureQueue_Enqueue_Err1);
                        }
                        if (_NullPolicy == NullPolicy.SkipNull)
                        {
                            return;
                        }
                    }
                    // The clone lets the caller reuse its buffer after Enqueue returns;
                    // Array.Clone is shallow, so for reference types the elements themselves are
                    // shared. Null becomes a zero-length array so Dequeue can sum lengths.
                    _ByteQueue.Enqueue(newData == null ? new T[0] : (T[])newData.Clone());

                    // Set after the array is queued and still inside the lock, so a waiter woken
                    // by it finds the data.
                    _ByteQueueEvent.Set();
                }
            }
            catch (Exception ex)
            {
                APILogger.LogString("SecureQueue.Enqueue: The queue(" + Name + ") threw an exception. "
                + ex.Message + " " + ex.StackTrace);

                // Logged and rethrown, unlike the other members, which log, show a message box and
                // carry on.
                throw;
            }
        }

        public bool WaitForData(int TimeoutMillisec)
        {
            try
            {
                // True if the event was set within the timeout, false on timeout; Timeout.Infinite
                // (-1) waits without limit.
                return _ByteQueueEvent.WaitOne(TimeoutMillisec, false);
            }
            catch (Exception ex)
            {
                APILogger.LogString("SecureQueue.WaitForData: The queue(" + Name + ") threw an exception. "
                + ex.Message + " " + ex.StackTrace);
                MessageBox.Show("SecureQueue.WaitForData: The queue(" + Name + ") threw an exception. "
                + ex.Message + " " );
            }
            // Reached only after an exception, which is reported and turned into false.
            return false;
        }

        /// <summary>
        /// Exposes the same event WaitForData waits on, so callers can wait on it together with
        /// other handles.
        /// </summary>
        public WaitHandle QueueWaitHandle
        {
            get
            {
                return _ByteQueueEvent;
            }
        }
        public T[] Dequeue(bool resetEvent)
        {
            try
            {
                lock (_ByteQueueLock)
                {
                    // Cleared under the lock before draining, so only a later Enqueue sets it
                    // again and waiters wake only for data queued after this call.
                    _ByteQueueEvent.Reset();
                    if (_ByteQueue.Count == 0)
                    {
                        return new T[0];
                    }
                    else if (_ByteQueue.Count == 1)
                    {
                        // A single entry is returned as stored; it is already the copy made by
                        // Enqueue, so no further copy is needed.
                        return _ByteQueue.Dequeue();
                    }
                    // With several entries, lengths are summed to size one output array: for [1,2]
                    // then [3], total is 3 and the result is [1,2,3] in enqueue order.
                    int total = _ByteQueue.Sum(arr => arr.Length);
                    // Happens only when AllowNull queued several empty arrays; the notice is
                    // reported, and a zero-length array is still returned.
                    if (total == 0)
                    {
                        APILogger.LogString("SecureQueue.Dequeue: The queue(" + Name + ") has 0 bytes!");
                        MessageBox.Show("SecureQueue.Dequeue: The queue(" + Name + ") has 0 bytes!");
                    }
                    T[] large = new T[total];
                    int location = 0;
                    while (_ByteQueue.Count > 0)
                    {
                        T[] next = _ByteQueue.Dequeue();
                        Array.Copy(next, 0, large, location, next.Length);
                        location = location + next.Length;
                    }
                    return large;
                }
            }
            catch (Exception ex)
            {
                APILogger.LogString("SecureQueue.Dequeue: The queue(" + Name + ") threw an exception. "
                + ex.Message + " " + ex.StackTrace);
                MessageBox.Show("SecureQueue.Dequeue: The queue(" + Name + ") threw an exception. "
                + ex.Message + " ");
            }

            // Returned only after an exception has been reported.
            return new T[0];
        }

        public void Flush()
        {
            try
            {
                lock (_ByteQueueLock)
                {
                    _ByteQueueEvent.Reset();
                    _ByteQueue.Clear();
                }
            }
            catch (Exception ex)
            {
                APILogger.LogString("SecureQueue.Flush: The queue(" + Name + ") threw an exception. "
                + ex.Message + " " + ex.StackTrace);
                MessageBox.Show("SecureQueue.Flush: The queue(" + Name + ") threw an exception. "
                + ex.Message + " ");
            }
        }

        /// <summary>
        /// A zero-length array stored under AllowNull counts as an entry, so this can be false
        /// while Dequeue returns no elements.
        /// </summary>
        public bool IsEmpty()
        {
            return _ByteQueue.Count == 0;
        }

        ~SecureQueue()
        {
        }

        public void Dispose()
        { }
    }

    /// <summary>
    /// This class converts the 8 bit bytes into set sizes of data
    /// </summary>
    public class ByteConvertor
    {
        public static void Convert(byte[] input, int offset, out byte value)
        {
            value = input[offset];
        }

        public static void Convert(byte[] input, int offset, out UInt16 value)
        {
            // Big-endian: the byte at offset is the high byte, so 0x12, 0x34 give 0x1234 (4660).
            // Both offset and offset + 1 must be in range.
            value = (UInt16)((input[offset] << 8) | (input[offset + 1]));
        }

        public static void Convert(byte[] input, int offset, out Int16 value)
        {
            // The combined int is narrowed to 16 bits, so 0xFF, 0xFE give -2.
            value = (Int16)((input[offset] << 8) | (input[offset + 1]));
        }

        public static void Convert(byte[] input, int offset, out UInt32 value)
        {
            // The first byte shifted by 24 can set the int sign bit; the cast to UInt32 keeps the
            // bit pattern, so 0xFF, 0, 0, 1 give 4278190081.
            value = (UInt32)((input[offset] << 24) | (input[offset + 1] << 16)
                | (input[offset + 2] << 8) | input[offset + 3]);
        }

        public static void Convert(byte[] input, int offset, out Int32 value)
        {
            value = (input[offset] << 24) | (input[offset + 1] << 16)
                | (input[offset + 2] << 8) | input[offset + 3];
        }

        public static void Convert(byte[] input, int offset, out UInt64 value)
        {
            // Each byte is widened before shifting because an int shift by 56 uses only the low
            // five bits of the count (56 becomes 24) and would lose the high bytes.
            value = ((UInt64)input[offset] << 56) | ((UInt64)input[offset + 1] << 48)
                | ((UInt64)input[offset + 2] << 40) | ((UInt64)input[offset + 3] << 32)
                | ((UInt64)input[offset + 4] << 24) | ((UInt64)input[offset + 5] << 16)
                | ((UInt64)input[offset + 6] << 8) | input[offset + 7];
        }

        public static void Convert(byte[] input, int offset, out Int64 value)
        {
            value = ((Int64)input[offset] << 56) | ((Int64)input[offset + 1] << 48)
                | ((Int64)input[offset + 2] << 40) | ((Int64)input[offset + 3] << 32)
                | ((Int64)input[offset + 4] << 24) | ((Int64)input[offset + 5] << 16)
                | ((Int64)input[offset + 6] << 8) | input[offset + 7];
        }

        public static void Convert(byte[] input, int offset, out float value)
        {
            // Unlike the integer overloads, BitConverter reads in the machine's byte order rather
            // than big-endian.
            value = BitConverter.ToSingle(input, offset);
        }

        public static void Convert(byte[] input, int offset, out double value)
        {
            value = BitConverter.ToDouble(input, offset);
        }

        public static void Convert(byte[] input, int offset, out string value)
        {
            StringBuilder sb = new StringBuilder();
            // Stops at the first zero byte or the array end; an offset at or past the end gives an
            // empty string. Each byte becomes the char with the same code, so 0x41, 0x42, 0x00
            // read from 0 give "AB".
            for (int i = offset; (i < input.Length) && (input[i] != 0); i++)
            {
                sb.Append((char)input[i]);
            }
            value = sb.ToString();
        }

        static public Byte[] ToByteArray(String input)
        {
            var chars = input.ToCharArray();
            Byte[] ret = new byte[chars.Length + 1];
            for (int i = 0; i < chars.Length; i++)
            {
                // Each char is cut to its low 8 bits, so characters above 255 do not survive a
                // round trip through Convert.
                ret[i] = (Byte)chars[i];
            }
            // The trailing zero is the terminator Convert(string) stops at; "AB" becomes 0x41,
            // 0x42, 0x00.
            ret[chars.Length] = 0;
            return ret;
        }

        static public Byte[] ToByteArray(Byte input)
        {
            return new byte[] { input };
        }

        static public Byte[] ToByteArray(UInt16 input)
        {
            // High byte first, the order Convert(UInt16) reads.
            return new byte[] { (byte)((input >> 8) & 0xff), (byte)(input & 0xff) };
        }

        static public Byte[] ToByteArray(Int16 input)
        {
            // The shift promotes to int with sign extension and the mask keeps one byte, so -2
            // gives 0xFF, 0xFE.
            return new byte[] { (byte)((input >> 8) & 0xff), (byte)(input & 0xff) };
        }

        static public Byte[] ToByteArray(UInt32 input)
        {
            return new byte[] { (byte)((input >> 24) & 0xff), 
                (byte)((input >> 16) & 0xff), (byte)((input >> 8) & 0xff), (byte)(input & 0xff) };
        }

        static public Byte[] ToByteArray(Int32 input)
        {
            return new byte[] { (byte)((input >> 24) & 0xff), 
                (byte)((input >> 16) & 0xff), (byte)((input >> 8) & 0xff), (byte)(input & 0xff) };
        }

        static public Byte[] ToByteArray(UInt64 input)
        {
            return new byte[] { (byte)((input >> 56) & 0xff), (byte)((input >> 48) & 0xff),
                (byte)((input >> 40) & 0xff), (byte)((input >> 32) & 0xff), (byte)((input >> 24) & 0xff),
                (byte)((input >> 16) & 0xff), (byte)((input >> 8) & 0xff), (byte)(input & 0xff) };
        }

        static public Byte[] ToByteArray(Int64 input)
        {
            // The unchecked cast keeps the two's-complement bits, so Convert(Int64) reads back the
            // same value.
            return ToByteArray(unchecked((UInt64)input));
        }

        static public Byte[] ToByteArray(float input)
        {
            // Native byte order, as Convert(float) reads, not the big-endian order of the integer
            // overloads.
            return BitConverter.GetBytes(input);
        }

        static public Byte[] ToByteArray(double input)
        {
            return BitConverter.GetBytes(input);
        }
    }
}

/*
 * Reads and writes a tree of recording messages in a keyed binary layout. A Recording holds start
 * and end time stamps, a list of Samples and two DeviceInfo records; each Sample holds a Location
 * and Annotations, and a Location holds a Coordinate and a Reading2 with its Detail2 and Notes.
 * Every message type follows one pattern: Parse, ParseDelimited and ParseWithLength make a fresh
 * instance and pass it to the matching Merge method, while WriteTo, ToByteArray and
 * WriteDelimitedTo go the other way. A Merge method reads one key byte at a time and dispatches on
 * it, and a parent hands the same stream to its child's delimited reader, so all levels share one
 * stream position. On writes, each nested message is first written into its own MemoryStream so
 * that its length can go in front of it, and a few required fields throw ArgumentNullException
 * when null.
 */
using Configuration.Loading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Windows.Devices.Geolocation;

namespace Tracking
{
  /// <summary>
  /// The top-level message. Its key bytes 10, 18, 26, 34 and 42 follow the layout of field number
  /// times eight plus wire type, so they are fields 1 to 5, each with wire type 2 (a
  /// length-prefixed body). Of the five fields, only StartTime has to be set for WriteTo to
  /// succeed.
  /// </summary>
  internal class Recording
  {
    /// <summary>
    /// Required on write: WriteTo checks this before writing anything. On read, a second key 10 is
    /// merged into the TimeStamp already held here rather than replacing it.
    /// </summary>
    private TimeStamp startTime;
    /// <summary>
    /// Optional. WriteTo emits key 18 only when this is set, and CreateFromSamples leaves it null.
    /// </summary>
    private TimeStamp endTime;
    /// <summary>
    /// The Merge methods replace null with an empty list before reading, so after any parse this is
    /// non-null even when the input had no key 26. Each key 26 appends one Sample in stream order.
    /// </summary>
    private List<Recording.Sample> samples;
    /// <summary>
    /// Travels under key 34 and is written only when non-null. It uses the same DeviceInfo type as
    /// source, so the two differ only by key.
    /// </summary>
    private Recording.DeviceInfo device;
    /// <summary>
    /// Travels under key 42. Because WriteTo writes it last, a null value simply ends the write.
    /// </summary>
    private Recording.DeviceInfo source;
    [global::System.Runtime.CompilerServices.SpecialName]
    public TimeStamp StartTime()
    {
      return this.startTime;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public void StartTime(TimeStamp value)
    {
      this.startTime = value;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public TimeStamp EndTime()
    {
      return this.endTime;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public void EndTime(TimeStamp value)
    {
      this.endTime = value;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public List<Recording.Sample> Samples()
    {
      return this.samples;
    }

    /// <summary>
    /// Stores the caller's list reference itself, so later changes to that list show up in this
    /// recording and in what WriteTo emits.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    public void Samples(List<Recording.Sample> value)
    {
      this.samples = value;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public Recording.DeviceInfo Device()
    {
      return this.device;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public void Device(Recording.DeviceInfo value)
    {
      this.device = value;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public Recording.DeviceInfo Source()
    {
      return this.source;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public void Source(Recording.DeviceInfo value)
    {
      this.source = value;
    }

    /// <summary>
    /// Reads until the stream reports its end, so from the current position the stream must hold
    /// exactly one Recording. Any bytes after it would be read as more fields of the same message.
    /// </summary>
    public static Recording Parse(Stream stream)
    {
      Recording instance = new Recording();
      MergeFrom(stream, instance);
      return instance;
    }

    /// <summary>
    /// Expects a length prefix at the current position, as WriteDelimitedTo writes it. Reading
    /// stops at the end of that many bytes and leaves the stream on whatever follows, so several
    /// recordings can be read back to back.
    /// </summary>
    public static Recording ParseDelimited(Stream stream)
    {
      Recording instance = new Recording();
      MergeDelimitedFrom(stream, instance);
      return instance;
    }

    /// <summary>
    /// For a caller that already knows the body's byte count and has consumed any prefix itself.
    /// The length counts from the current position.
    /// </summary>
    public static Recording ParseWithLength(Stream stream, int length)
    {
      Recording instance = new Recording();
      MergeWithLength(stream, length, instance);
      return instance;
    }

    /// <summary>
    /// Wraps the buffer in a MemoryStream and reads it to the end. A null buffer fails in the
    /// MemoryStream constructor with ArgumentNullException.
    /// </summary>
    public static Recording Parse(byte[] buffer)
    {
      Recording instance = new Recording();
      using (MemoryStream ms = new MemoryStream(buffer))
        Recording.MergeFrom(ms, instance);
      return instance;
    }

    /// <summary>
    /// Adds the buffer's fields to an existing instance. Nested messages already present are merged
    /// into, new samples are appended, and fields absent from the buffer keep their values.
    /// </summary>
    public static Recording MergeFrom(byte[] buffer, Recording instance)
    {
      using (MemoryStream ms = new MemoryStream(buffer))
        Recording.MergeFrom(ms, instance);
      return instance;
    }

    /// <summary>
    /// Here the end of the stream is the normal end of the message, unlike the delimited readers,
    /// where it is an error. The switch works on the raw first byte of each key, and each of the
    /// five known keys fits in one byte.
    /// </summary>
    public static Recording MergeFrom(Stream stream, Recording instance)
    {
      // Runs first so that case 26 can add without a null check. An existing list is kept and
      // appended to.
      if (instance.Samples() == null)
        instance.Samples(new List<Recording.Sample>());
      while (true)
      {
        // ReadByte returns -1 at the end of the stream and 0 to 255 otherwise, so the int must be
        // checked before it is cast to byte.
        int keyByte = stream.ReadByte();
        if (keyByte == -1)
          break;
        switch (keyByte)
        {
          // When key 10 appears twice, the second body merges into the TimeStamp read from the
          // first. Fields that the second copy lacks keep their first values.
          case 10:
            if (instance.StartTime() == null)
              instance.StartTime(TimeStamp.ParseDelimited(stream));
            else
              TimeStamp.MergeDelimitedFrom(stream, instance.StartTime());
            continue;
          // Key 18 is field 2. EndTime follows the same create-or-merge rule as StartTime but is
          // not required on write.
          case 18:
            if (instance.EndTime() == null)
              instance.EndTime(TimeStamp.ParseDelimited(stream));
            else
              TimeStamp.MergeDelimitedFrom(stream, instance.EndTime());
            continue;
          case 26:
            // A repeated field: each occurrence becomes a new list entry, so two keys 26 give two
            // samples in the order they were read.
            instance.Samples().Add(Recording.Sample.ParseDelimited(stream));
            continue;
          case 34:
            if (instance.Device() == null)
              instance.Device(Recording.DeviceInfo.ParseDelimited(stream));
            else
              Recording.DeviceInfo.MergeDelimitedFrom(stream, instance.Device());
            continue;
          case 42:
            // Source is read by the same DeviceInfo delimited reader as Device. That reader sets
            // Kind to Primary before reading, also when it merges into an existing Source.
            if (instance.Source() == null)
              instance.Source(Recording.DeviceInfo.ParseDelimited(stream));
            else
              Recording.DeviceInfo.MergeDelimitedFrom(stream, instance.Source());
            continue;
          default:
            // Any other key byte is passed to WireCodec.ReadKey. A field number of 0 is rejected,
            // and anything else is handed to WireCodec.SkipField and the loop continues. Keys of 128 or
            // more land here too.
            WireField field = WireCodec.ReadKey((byte) keyByte, stream);
            if (field.FieldNumber() == 0U)
              throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
            WireCodec.SkipField(stream, field);
            continue;
        }
      }
      return instance;
    }

    /// <summary>
    /// Reads a length with WireCodec.ReadUInt32, then parses fields until the position reaches
    /// exactly that many bytes past the prefix. Because it uses Stream.Position, the stream must
    /// support seeking. Example: a prefix of 40 that ends at position 100 sets the limit to 140.
    /// </summary>
    public static Recording MergeDelimitedFrom(Stream stream, Recording instance)
    {
      if (instance.Samples() == null)
        instance.Samples(new List<Recording.Sample>());
      // The uint result is widened to long, so adding it to the position cannot overflow int.
      long length = WireCodec.ReadUInt32(stream);
      // The limit is taken after the prefix has been read, so the length covers only the message
      // body.
      long limit = stream.Position + length;
      while (true)
      {
        // Checked before every key. Reaching the limit exactly is the normal exit. Passing it
        // means the last field ran past the declared length, and the read fails with
        // InvalidOperationException instead of returning.
        if (stream.Position >= limit)
        {
          if (stream.Position == limit)
            break;
          throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
        }
        int keyByte = stream.ReadByte();
        // Running out of bytes before the limit means the data is shorter than its prefix
        // declared.
        if (keyByte == -1)
          throw new EndOfStreamException();
        switch (keyByte)
        {
          // The cases match MergeFrom exactly; only the way the loop ends differs. Recording
          // itself is reached here only through ParseDelimited, since no other message nests a
          // Recording.
          case 10:
            if (instance.StartTime() == null)
              instance.StartTime(TimeStamp.ParseDelimited(stream));
            else
              TimeStamp.MergeDelimitedFrom(stream, instance.StartTime());
            continue;
          case 18:
            if (instance.EndTime() == null)
              instance.EndTime(TimeStamp.ParseDelimited(stream));
            else
              TimeStamp.MergeDelimitedFrom(stream, instance.EndTime());
            continue;
          case 26:
            instance.Samples().Add(Recording.Sample.ParseDelimited(stream));
            continue;
          case 34:
            if (instance.Device() == null)
              instance.Device(Recording.DeviceInfo.ParseDelimited(stream));
            else
              Recording.DeviceInfo.MergeDelimitedFrom(stream, instance.Device());
            continue;
          case 42:
            if (instance.Source() == null)
              instance.Source(Recording.DeviceInfo.ParseDelimited(stream));
            else
              Recording.DeviceInfo.MergeDelimitedFrom(stream, instance.Source());
            continue;
          default:
            WireField field = WireCodec.ReadKey((byte) keyByte, stream);
            if (field.FieldNumber() == 0U)
              throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
            WireCodec.SkipField(stream, field);
            continue;
        }
      }
      return instance;
    }

    /// <summary>
    /// Works like MergeDelimitedFrom, but the caller supplies the length. A length of 0 returns at
    /// once with only the Samples list set up. A negative length puts the limit behind the
    /// position, so the first check throws InvalidOperationException.
    /// </summary>
    public static Recording MergeWithLength(Stream stream, int length, Recording instance)
    {
      if (instance.Samples() == null)
        instance.Samples(new List<Recording.Sample>());
      // The int length is widened to long before the addition.
      long limit = stream.Position + (long) length;
      while (true)
      {
        if (stream.Position >= limit)
        {
          if (stream.Position == limit)
            break;
          throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
        }
        int keyByte = stream.ReadByte();
        if (keyByte == -1)
          throw new EndOfStreamException();
        switch (keyByte)
        {
          case 10:
            if (instance.StartTime() == null)
              instance.StartTime(TimeStamp.ParseDelimited(stream));
            else
              TimeStamp.MergeDelimitedFrom(stream, instance.StartTime());
            continue;
          case 18:
            if (instance.EndTime() == null)
              instance.EndTime(TimeStamp.ParseDelimited(stream));
            else
              TimeStamp.MergeDelimitedFrom(stream, instance.EndTime());
            continue;
          case 26:
            instance.Samples().Add(Recording.Sample.ParseDelimited(stream));
            continue;
          case 34:
            if (instance.Device() == null)
              instance.Device(Recording.DeviceInfo.ParseDelimited(stream));
            else
              Recording.DeviceInfo.MergeDelimitedFrom(stream, instance.Device());
            continue;
          case 42:
            if (instance.Source() == null)
              instance.Source(Recording.DeviceInfo.ParseDelimited(stream));
            else
              Recording.DeviceInfo.MergeDelimitedFrom(stream, instance.Source());
            continue;
          default:
            WireField field = WireCodec.ReadKey((byte) keyByte, stream);
            if (field.FieldNumber() == 0U)
              throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
            WireCodec.SkipField(stream, field);
            continue;
        }
      }
      return instance;
    }

    /// <summary>
    /// Writes fields in key order 10, 18, 26, 34, 42. The readers accept any order, but keeping
    /// this order gives the same bytes on every write of the same data. Null optional fields are
    /// left out entirely, and an empty Samples list writes nothing for key 26.
    /// </summary>
    public static void WriteTo(Stream stream, Recording instance)
    {
      // This runs before any byte is written, so a recording without a start time leaves the
      // target stream unchanged. The first argument is the parameter name and the second the
      // message, per the ArgumentNullException constructor.
      if (instance.StartTime() == null)
        throw new ArgumentNullException(Strings.ErrorMessages.StringAt31(), Strings.ErrorMessages.StringAt32());
      stream.WriteByte(10);
      // The TimeStamp is written into a scratch stream first, because its length has to be written
      // before its bytes.
      using (MemoryStream ms = new MemoryStream())
      {
        TimeStamp.WriteTo(ms, instance.StartTime());
        uint length = (uint) ms.Length;
        WireCodec.WriteUInt32(stream, length);
        // GetBuffer returns the internal array, which is usually larger than what was written, so
        // only the first length bytes are copied. This avoids the extra copy that ToArray would
        // make.
        stream.Write(ms.GetBuffer(), 0, (int) length);
      }
      if (instance.EndTime() != null)
      {
        stream.WriteByte(18);
        using (MemoryStream ms = new MemoryStream())
        {
          TimeStamp.WriteTo(ms, instance.EndTime());
          uint length = (uint) ms.Length;
          WireCodec.WriteUInt32(stream, length);
          stream.Write(ms.GetBuffer(), 0, (int) length);
        }
      }
      // A null list is allowed here and writes nothing, the same as an empty one.
      if (instance.Samples() != null)
      {
        // Writes one key 26 and one length-prefixed body per sample, in list order, so a round
        // trip keeps the order.
        foreach (Recording.Sample sample in instance.Samples())
        {
          stream.WriteByte(26);
          using (MemoryStream ms = new MemoryStream())
          {
            Recording.Sample.WriteTo(ms, sample);
            uint length = (uint) ms.Length;
            WireCodec.WriteUInt32(stream, length);
            stream.Write(ms.GetBuffer(), 0, (int) length);
          }
        }
      }
      // Device and Source each get their own scratch stream. DeviceInfo.WriteTo always emits its
      // numeric fields, so even an empty DeviceInfo gives a non-empty body.
      if (instance.Device() != null)
      {
        stream.WriteByte(34);
        using (MemoryStream ms = new MemoryStream())
        {
          Recording.DeviceInfo.WriteTo(ms, instance.Device());
          uint length = (uint) ms.Length;
          WireCodec.WriteUInt32(stream, length);
          stream.Write(ms.GetBuffer(), 0, (int) length);
        }
      }
      // Source is the last field, so a null Source ends the write here.
      if (instance.Source() == null)
        return;
      stream.WriteByte(42);
      using (MemoryStream ms = new MemoryStream())
      {
        Recording.DeviceInfo.WriteTo(ms, instance.Source());
        uint length = (uint) ms.Length;
        WireCodec.WriteUInt32(stream, length);
        stream.Write(ms.GetBuffer(), 0, (int) length);
      }
    }

    /// <summary>
    /// ToArray copies exactly Length bytes, so the result has no spare capacity. Like WriteTo, it
    /// throws ArgumentNullException when StartTime is null.
    /// </summary>
    public static byte[] ToByteArray(Recording instance)
    {
      using (MemoryStream ms = new MemoryStream())
      {
        Recording.WriteTo(ms, instance);
        return ms.ToArray();
      }
    }

    /// <summary>
    /// Writes the body length and then the body, which is the layout ParseDelimited and
    /// MergeDelimitedFrom expect. The whole message is built in memory first to learn its length.
    /// </summary>
    public static void WriteDelimitedTo(Stream stream, Recording instance)
    {
      byte[] data = Recording.ToByteArray(instance);
      WireCodec.WriteUInt32(stream, (uint) data.Length);
      stream.Write(data, 0, data.Length);
    }

    /// <summary>
    /// Builds a recording whose start time is the moment of the call, in local time. EndTime,
    /// Device and Source stay null, which WriteTo accepts because only StartTime is required.
    /// </summary>
    internal static Recording CreateFromSamples(List<Recording.Sample> samples)
    {
      DateTimeOffset now = DateTimeOffset.Now;
      Recording recording = new Recording();
      TimeStamp start = new TimeStamp();
      // DateTimeOffset.DateTime is the local clock reading with the offset dropped. The offset is
      // kept separately on the next line.
      start.Timestamp = TimeConverter.ToTimestamp(now.DateTime);
      // The offset in whole seconds. At UTC+02:00 this is 7200, and at UTC-05:30 it is -19800.
      start.UtcOffset = (int) now.Offset.TotalSeconds;
      recording.StartTime(start);
      // The caller's list is stored by reference, not copied, so the caller and this recording
      // share it.
      recording.Samples(samples);
      return recording;
    }

    /// <summary>
    /// Gets the size by serializing the whole recording and taking the array length. Each call
    /// therefore costs a full write, and it throws ArgumentNullException when StartTime is null.
    /// The figure has no length prefix, so WriteDelimitedTo output is longer by the size of the
    /// prefix.
    /// </summary>
    internal int ComputeSize()
    {
      return Recording.ToByteArray(this).Length;
    }

    /// <summary>
    /// A position fix whose seven fields are all written on every WriteTo. Keys 9 and 17 are fields
    /// 1 and 2 with wire type 1, eight fixed bytes, so latitude and longitude go through
    /// BinaryReader and BinaryWriter instead of WireCodec. Keys 24 to 56 are fields 3 to 7 with
    /// wire type 0.
    /// </summary>
    internal class Coordinate
    {
      private double latitude;
      private double longitude;
      /// <summary>
      /// When the Geocoordinate constructor fills this, it holds whatever TimeConverter.ToTimestamp
      /// returns for the fix time.
      /// </summary>
      private ulong timestamp;
      private uint accuracy;
      private uint heading;
      private uint speed;
      /// <summary>
      /// Signed, but carried on the wire as an unsigned 64-bit value. WriteTo and the case 56 reads
      /// show how a negative value comes back.
      /// </summary>
      private int altitude;
      [global::System.Runtime.CompilerServices.SpecialName]
      public double Latitude()
      {
        return this.latitude;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Latitude(double value)
      {
        this.latitude = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public double Longitude()
      {
        return this.longitude;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Longitude(double value)
      {
        this.longitude = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public ulong Timestamp()
      {
        return this.timestamp;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Timestamp(ulong value)
      {
        this.timestamp = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public uint Accuracy()
      {
        return this.accuracy;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Accuracy(uint value)
      {
        this.accuracy = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public uint Heading()
      {
        return this.heading;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Heading(uint value)
      {
        this.heading = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public uint Speed()
      {
        return this.speed;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Speed(uint value)
      {
        this.speed = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public int Altitude()
      {
        return this.altitude;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Altitude(int value)
      {
        this.altitude = value;
      }

      /// <summary>
      /// Parses a stream that holds one Coordinate running to its end. Nested Coordinates inside
      /// Location and Annotation are read through ParseDelimited instead.
      /// </summary>
      public static Recording.Coordinate Parse(Stream stream)
      {
        Recording.Coordinate instance = new Recording.Coordinate();
        MergeFrom(stream, instance);
        return instance;
      }

      /// <summary>
      /// Used by Location (key 26) and Annotation (key 50) when they have no Position yet.
      /// </summary>
      public static Recording.Coordinate ParseDelimited(Stream stream)
      {
        Recording.Coordinate instance = new Recording.Coordinate();
        MergeDelimitedFrom(stream, instance);
        return instance;
      }

      /// <summary>
      /// Expects the caller to have consumed any prefix; the length counts from the current
      /// position.
      /// </summary>
      public static Recording.Coordinate ParseWithLength(Stream stream, int length)
      {
        Recording.Coordinate instance = new Recording.Coordinate();
        MergeWithLength(stream, length, instance);
        return instance;
      }

      /// <summary>
      /// Reads the whole buffer as one Coordinate. Fields missing from the buffer stay at 0.
      /// </summary>
      public static Recording.Coordinate Parse(byte[] buffer)
      {
        Recording.Coordinate instance = new Recording.Coordinate();
        using (MemoryStream ms = new MemoryStream(buffer))
          Recording.Coordinate.MergeFrom(ms, instance);
        return instance;
      }

      public static Recording.Coordinate MergeFrom(byte[] buffer, Recording.Coordinate instance)
      {
        using (MemoryStream ms = new MemoryStream(buffer))
          Recording.Coordinate.MergeFrom(ms, instance);
        return instance;
      }

      /// <summary>
      /// There is no list to prepare here. A repeated key simply overwrites the earlier value, so
      /// the last occurrence wins.
      /// </summary>
      public static Recording.Coordinate MergeFrom(Stream stream, Recording.Coordinate instance)
      {
        // The reader is used only for the two doubles. It is not disposed, because disposing a
        // BinaryReader closes the stream it wraps.
        BinaryReader reader = new BinaryReader(stream);
        while (true)
        {
          int keyByte = stream.ReadByte();
          if (keyByte == -1)
            break;
          switch (keyByte)
          {
            case 9:
              // ReadDouble takes eight bytes in little-endian order, matching
              // BinaryWriter.Write(double) in WriteTo.
              instance.Latitude(reader.ReadDouble());
              continue;
            case 17:
              instance.Longitude(reader.ReadDouble());
              continue;
            case 24:
              // Key 24 is field 3 with wire type 0. The full 64-bit value is kept, with no
              // narrowing.
              instance.Timestamp(WireCodec.ReadUInt64(stream));
              continue;
            case 32:
              instance.Accuracy(WireCodec.ReadUInt32(stream));
              continue;
            case 40:
              instance.Heading(WireCodec.ReadUInt32(stream));
              continue;
            case 48:
              instance.Speed(WireCodec.ReadUInt32(stream));
              continue;
            case 56:
              // The 64-bit value is cut to its low 32 bits. Example: -5 written by WriteTo as the
              // ulong 18446744073709551611 comes back here as -5.
              instance.Altitude((int) WireCodec.ReadUInt64(stream));
              continue;
            default:
              // Under the key layout, a key byte from 0 to 7 gives field number 0 and throws. A
              // byte such as 64 (field 8, wire type 0) is taken as a key, and its value is
              // skipped.
              WireField field = WireCodec.ReadKey((byte) keyByte, stream);
              if (field.FieldNumber() == 0U)
                throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
              WireCodec.SkipField(stream, field);
              continue;
          }
        }
        return instance;
      }

      /// <summary>
      /// The parent has already consumed the key byte; this method consumes the length prefix and
      /// then exactly that many bytes.
      /// </summary>
      public static Recording.Coordinate MergeDelimitedFrom(Stream stream, Recording.Coordinate instance)
      {
        BinaryReader reader = new BinaryReader(stream);
        long length = WireCodec.ReadUInt32(stream);
        // A Coordinate written by WriteTo has no optional parts, so its declared length depends
        // only on how many bytes the five WireCodec values take.
        long limit = stream.Position + length;
        while (true)
        {
          if (stream.Position >= limit)
          {
            if (stream.Position == limit)
              break;
            // A field whose bytes run past the declared length ends here. An example is a double
            // whose eight bytes straddle the limit.
            throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
          }
          int keyByte = stream.ReadByte();
          if (keyByte == -1)
            throw new EndOfStreamException();
          switch (keyByte)
          {
            case 9:
              instance.Latitude(reader.ReadDouble());
              continue;
            case 17:
              instance.Longitude(reader.ReadDouble());
              continue;
            case 24:
              instance.Timestamp(WireCodec.ReadUInt64(stream));
              continue;
            case 32:
              instance.Accuracy(WireCodec.ReadUInt32(stream));
              continue;
            case 40:
              instance.Heading(WireCodec.ReadUInt32(stream));
              continue;
            case 48:
              instance.Speed(WireCodec.ReadUInt32(stream));
              continue;
            case 56:
              instance.Altitude((int) WireCodec.ReadUInt64(stream));
              continue;
            default:
              WireField field = WireCodec.ReadKey((byte) keyByte, stream);
              if (field.FieldNumber() == 0U)
                throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
              WireCodec.SkipField(stream, field);
              continue;
          }
        }
        return instance;
      }

      /// <summary>
      /// Same dispatch as MergeDelimitedFrom, with the length passed in. A length of 0 leaves every
      /// field as it was.
      /// </summary>
      public static Recording.Coordinate MergeWithLength(Stream stream, int length, Recording.Coordinate instance)
      {
        BinaryReader reader = new BinaryReader(stream);
        long limit = stream.Position + (long) length;
        while (true)
        {
          if (stream.Position >= limit)
          {
            if (stream.Position == limit)
              break;
            throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
          }
          int keyByte = stream.ReadByte();
          if (keyByte == -1)
            throw new EndOfStreamException();
          switch (keyByte)
          {
            case 9:
              instance.Latitude(reader.ReadDouble());
              continue;
            case 17:
              instance.Longitude(reader.ReadDouble());
              continue;
            case 24:
              instance.Timestamp(WireCodec.ReadUInt64(stream));
              continue;
            case 32:
              instance.Accuracy(WireCodec.ReadUInt32(stream));
              continue;
            case 40:
              instance.Heading(WireCodec.ReadUInt32(stream));
              continue;
            case 48:
              instance.Speed(WireCodec.ReadUInt32(stream));
              continue;
            case 56:
              instance.Altitude((int) WireCodec.ReadUInt64(stream));
              continue;
            default:
              WireField field = WireCodec.ReadKey((byte) keyByte, stream);
              if (field.FieldNumber() == 0U)
                throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
              WireCodec.SkipField(stream, field);
              continue;
          }
        }
        return instance;
      }

      /// <summary>
      /// Writes all seven fields, zeros included: seven one-byte keys, sixteen bytes for the two
      /// doubles and five WireCodec values. Fields are never left out, so a parsed-and-rewritten
      /// Coordinate always carries every key.
      /// </summary>
      public static void WriteTo(Stream stream, Recording.Coordinate instance)
      {
        // Left undisposed so that the caller's stream stays open after the write.
        BinaryWriter writer = new BinaryWriter(stream);
        stream.WriteByte(9);
        // Eight little-endian bytes follow key 9, which the readers take back with ReadDouble.
        writer.Write(instance.Latitude());
        stream.WriteByte(17);
        writer.Write(instance.Longitude());
        stream.WriteByte(24);
        WireCodec.WriteUInt64(stream, instance.Timestamp());
        stream.WriteByte(32);
        WireCodec.WriteUInt32(stream, instance.Accuracy());
        stream.WriteByte(40);
        WireCodec.WriteUInt32(stream, instance.Heading());
        stream.WriteByte(48);
        WireCodec.WriteUInt32(stream, instance.Speed());
        stream.WriteByte(56);
        // Casting a negative altitude to ulong keeps its two's-complement bits: -5 becomes
        // 18446744073709551611, and the (int) cast in the readers turns it back into -5.
        WireCodec.WriteUInt64(stream, (ulong) instance.Altitude());
      }

      public static byte[] ToByteArray(Recording.Coordinate instance)
      {
        using (MemoryStream ms = new MemoryStream())
        {
          Recording.Coordinate.WriteTo(ms, instance);
          return ms.ToArray();
        }
      }

      public static void WriteDelimitedTo(Stream stream, Recording.Coordinate instance)
      {
        byte[] data = Recording.Coordinate.ToByteArray(instance);
        WireCodec.WriteUInt32(stream, (uint) data.Length);
        stream.Write(data, 0, data.Length);
      }

      /// <summary>
      /// Leaves every field at 0. Callers that parse use this through the Parse and ParseDelimited
      /// helpers.
      /// </summary>
      public Coordinate()
      {
      }

      /// <summary>
      /// Copies a platform Geocoordinate. Accuracy is truncated to whole units, so 12.7 becomes 12.
      /// A missing heading, speed or altitude becomes 0 through GetValueOrDefault, so a stored 0
      /// cannot be told apart from an absent reading.
      /// </summary>
      public Coordinate(Geocoordinate geocoordinate)
      {
        this.Latitude(geocoordinate.Latitude);
        this.Longitude(geocoordinate.Longitude);
        // Timestamp.DateTime drops the offset, so TimeConverter gets the clock time as seen in the
        // fix's own offset.
        this.Timestamp(TimeConverter.ToTimestamp(geocoordinate.Timestamp.DateTime));
        this.Accuracy((uint) geocoordinate.Accuracy);
        // GetValueOrDefault yields 0.0 for a null Heading, and the uint cast then drops any
        // fraction, so 271.9 becomes 271.
        this.Heading((uint) geocoordinate.Heading.GetValueOrDefault());
        this.Speed((uint) geocoordinate.Speed.GetValueOrDefault());
        this.Altitude((int) geocoordinate.Altitude.GetValueOrDefault());
      }
    }

    /// <summary>
    /// One entry of Recording.Samples. It holds a time under key 8 (field 1, wire type 0), a
    /// required Location under key 18 and a repeated Annotation list under key 26.
    /// </summary>
    internal class Sample
    {
      /// <summary>
      /// Always written, even when 0. When read twice, the last value wins.
      /// </summary>
      private ulong time;
      /// <summary>
      /// Required: WriteTo throws when this is null, after it has already written the time.
      /// </summary>
      private Recording.Sample.Location fix;
      /// <summary>
      /// The Merge methods turn null into an empty list before reading, and each key 26 appends one
      /// entry.
      /// </summary>
      private List<Recording.Sample.Annotation> annotations;
      [global::System.Runtime.CompilerServices.SpecialName]
      public ulong Time()
      {
        return this.time;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Time(ulong value)
      {
        this.time = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public Recording.Sample.Location Fix()
      {
        return this.fix;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Fix(Recording.Sample.Location value)
      {
        this.fix = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public List<Recording.Sample.Annotation> Annotations()
      {
        return this.annotations;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Annotations(List<Recording.Sample.Annotation> value)
      {
        this.annotations = value;
      }

      public static Recording.Sample Parse(Stream stream)
      {
        Recording.Sample instance = new Recording.Sample();
        MergeFrom(stream, instance);
        return instance;
      }

      /// <summary>
      /// Recording uses this for every key 26, so each sample on the wire becomes a fresh instance
      /// rather than being merged into an earlier one.
      /// </summary>
      public static Recording.Sample ParseDelimited(Stream stream)
      {
        Recording.Sample instance = new Recording.Sample();
        MergeDelimitedFrom(stream, instance);
        return instance;
      }

      public static Recording.Sample ParseWithLength(Stream stream, int length)
      {
        Recording.Sample instance = new Recording.Sample();
        MergeWithLength(stream, length, instance);
        return instance;
      }

      public static Recording.Sample Parse(byte[] buffer)
      {
        Recording.Sample instance = new Recording.Sample();
        using (MemoryStream ms = new MemoryStream(buffer))
          Recording.Sample.MergeFrom(ms, instance);
        return instance;
      }

      public static Recording.Sample MergeFrom(byte[] buffer, Recording.Sample instance)
      {
        using (MemoryStream ms = new MemoryStream(buffer))
          Recording.Sample.MergeFrom(ms, instance);
        return instance;
      }

      /// <summary>
      /// Reads to the end of the stream. The Annotations list is prepared first so that repeated
      /// keys 26 can be appended.
      /// </summary>
      public static Recording.Sample MergeFrom(Stream stream, Recording.Sample instance)
      {
        // Keeps an existing list, so merging twice from the same bytes doubles the annotations.
        if (instance.Annotations() == null)
          instance.Annotations(new List<Recording.Sample.Annotation>());
        while (true)
        {
          int keyByte = stream.ReadByte();
          if (keyByte == -1)
            break;
          switch (keyByte)
          {
            case 8:
              // Key 8 carries the time directly with wire type 0; a later key 8 overwrites it.
              instance.Time(WireCodec.ReadUInt64(stream));
              continue;
            case 18:
              // A repeated key 18 merges into the Location already read, so its own Stamp and
              // Position are merged in turn rather than replaced.
              if (instance.Fix() == null)
                instance.Fix(Recording.Sample.Location.ParseDelimited(stream));
              else
                Recording.Sample.Location.MergeDelimitedFrom(stream, instance.Fix());
              continue;
            case 26:
              // Each annotation body is read through Annotation.ParseDelimited, which consumes its
              // own length prefix.
              instance.Annotations().Add(Recording.Sample.Annotation.ParseDelimited(stream));
              continue;
            default:
              WireField field = WireCodec.ReadKey((byte) keyByte, stream);
              if (field.FieldNumber() == 0U)
                throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
              WireCodec.SkipField(stream, field);
              continue;
          }
        }
        return instance;
      }

      /// <summary>
      /// Called from Recording through ParseDelimited for every key 26. The length prefix bounds
      /// the sample, so a trailing sample cannot consume the next one's bytes.
      /// </summary>
      public static Recording.Sample MergeDelimitedFrom(Stream stream, Recording.Sample instance)
      {
        if (instance.Annotations() == null)
          instance.Annotations(new List<Recording.Sample.Annotation>());
        // Read as a uint and widened to long before the limit is added.
        long length = WireCodec.ReadUInt32(stream);
        long limit = stream.Position + length;
        while (true)
        {
          if (stream.Position >= limit)
          {
            if (stream.Position == limit)
              break;
            throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
          }
          int keyByte = stream.ReadByte();
          if (keyByte == -1)
            throw new EndOfStreamException();
          switch (keyByte)
          {
            case 8:
              instance.Time(WireCodec.ReadUInt64(stream));
              continue;
            case 18:
              if (instance.Fix() == null)
                instance.Fix(Recording.Sample.Location.ParseDelimited(stream));
              else
                Recording.Sample.Location.MergeDelimitedFrom(stream, instance.Fix());
              continue;
            case 26:
              instance.Annotations().Add(Recording.Sample.Annotation.ParseDelimited(stream));
              continue;
            default:
              WireField field = WireCodec.ReadKey((byte) keyByte, stream);
              if (field.FieldNumber() == 0U)
                throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
              WireCodec.SkipField(stream, field);
              continue;
          }
        }
        return instance;
      }

      /// <summary>
      /// Same as MergeDelimitedFrom with the length supplied. A zero length still leaves a
      /// non-null, empty Annotations list.
      /// </summary>
      public static Recording.Sample MergeWithLength(Stream stream, int length, Recording.Sample instance)
      {
        if (instance.Annotations() == null)
          instance.Annotations(new List<Recording.Sample.Annotation>());
        // The limit counts from the position at the call, so the caller must not have read into
        // the body.
        long limit = stream.Position + (long) length;
        while (true)
        {
          if (stream.Position >= limit)
          {
            if (stream.Position == limit)
              break;
            throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
          }
          int keyByte = stream.ReadByte();
          if (keyByte == -1)
            throw new EndOfStreamException();
          switch (keyByte)
          {
            case 8:
              instance.Time(WireCodec.ReadUInt64(stream));
              continue;
            case 18:
              if (instance.Fix() == null)
                instance.Fix(Recording.Sample.Location.ParseDelimited(stream));
              else
                Recording.Sample.Location.MergeDelimitedFrom(stream, instance.Fix());
              continue;
            case 26:
              instance.Annotations().Add(Recording.Sample.Annotation.ParseDelimited(stream));
              continue;
            default:
              WireField field = WireCodec.ReadKey((byte) keyByte, stream);
              if (field.FieldNumber() == 0U)
                throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
              WireCodec.SkipField(stream, field);
              continue;
          }
        }
        return instance;
      }

      /// <summary>
      /// Key 8 and the time are written before Fix is checked. When Fix is null, the
      /// ArgumentNullException leaves those bytes on the stream; writing through ToByteArray keeps
      /// such partial bytes out of the caller's stream.
      /// </summary>
      public static void WriteTo(Stream stream, Recording.Sample instance)
      {
        stream.WriteByte(8);
        WireCodec.WriteUInt64(stream, instance.Time());
        // The first argument is the parameter name and the second the message, as in the other
        // required-field checks.
        if (instance.Fix() == null)
          throw new ArgumentNullException(Strings.ErrorMessages.StringAt33(), Strings.ErrorMessages.StringAt32());
        stream.WriteByte(18);
        // The Location goes into a scratch stream so that its length can be written first;
        // Location.WriteTo may itself throw there for a missing Stamp or Label.
        using (MemoryStream ms = new MemoryStream())
        {
          Recording.Sample.Location.WriteTo(ms, instance.Fix());
          uint length = (uint) ms.Length;
          WireCodec.WriteUInt32(stream, length);
          stream.Write(ms.GetBuffer(), 0, (int) length);
        }
        // A null list ends the write after the Fix, the same as an empty one.
        if (instance.Annotations() == null)
          return;
        // Each annotation gets its own key 26 and length prefix, in list order.
        foreach (Recording.Sample.Annotation annotation in instance.Annotations())
        {
          stream.WriteByte(26);
          using (MemoryStream ms = new MemoryStream())
          {
            Recording.Sample.Annotation.WriteTo(ms, annotation);
            uint length = (uint) ms.Length;
            WireCodec.WriteUInt32(stream, length);
            stream.Write(ms.GetBuffer(), 0, (int) length);
          }
        }
      }

      /// <summary>
      /// Fails with ArgumentNullException when Fix is null; no partial array is returned.
      /// </summary>
      public static byte[] ToByteArray(Recording.Sample instance)
      {
        using (MemoryStream ms = new MemoryStream())
        {
          Recording.Sample.WriteTo(ms, instance);
          return ms.ToArray();
        }
      }

      /// <summary>
      /// The body is fully built before the prefix is written, so a failing Fix check leaves the
      /// target stream unchanged.
      /// </summary>
      public static void WriteDelimitedTo(Stream stream, Recording.Sample instance)
      {
        byte[] data = Recording.Sample.ToByteArray(instance);
        WireCodec.WriteUInt32(stream, (uint) data.Length);
        stream.Write(data, 0, data.Length);
      }

      /// <summary>
      /// MemberwiseClone makes a shallow copy. The time is copied, but the clone shares the same
      /// Location object and the same Annotations list, so adding an annotation or editing the Fix
      /// through either copy shows in both.
      /// </summary>
      public Recording.Sample Clone()
      {
        return (Recording.Sample) this.MemberwiseClone();
      }

      /// <summary>
      /// Stamp (key 10) and Label (key 18) are required on write. Position (key 26, a Coordinate)
      /// and Reading (key 34, a Reading2) are optional.
      /// </summary>
      internal class Location
      {
        /// <summary>
        /// A nested TimeStamp, read through TimeStamp.ParseDelimited or merged through
        /// TimeStamp.MergeDelimitedFrom.
        /// </summary>
        private TimeStamp stamp;
        /// <summary>
        /// Read through WireCodec.ReadString and written as its UTF-8 bytes through
        /// WireCodec.WriteBytes.
        /// </summary>
        private string label;
        /// <summary>
        /// Shares the Coordinate type with Annotation.Position; both travel as length-prefixed
        /// bodies.
        /// </summary>
        private Recording.Coordinate position;
        /// <summary>
        /// A nested Reading2, written only when set.
        /// </summary>
        private Recording.Sample.Location.Reading2 reading;
        [global::System.Runtime.CompilerServices.SpecialName]
        public TimeStamp Stamp()
        {
          return this.stamp;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void Stamp(TimeStamp value)
        {
          this.stamp = value;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public string Label()
        {
          return this.label;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void Label(string value)
        {
          this.label = value;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public Recording.Coordinate Position()
        {
          return this.position;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void Position(Recording.Coordinate value)
        {
          this.position = value;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public Recording.Sample.Location.Reading2 Reading()
        {
          return this.reading;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void Reading(Recording.Sample.Location.Reading2 value)
        {
          this.reading = value;
        }

        public static Recording.Sample.Location Parse(Stream stream)
        {
          Recording.Sample.Location instance = new Recording.Sample.Location();
          Recording.Sample.Location.MergeFrom(stream, instance);
          return instance;
        }

        /// <summary>
        /// Sample calls this for key 18 when it has no Fix yet.
        /// </summary>
        public static Recording.Sample.Location ParseDelimited(Stream stream)
        {
          Recording.Sample.Location instance = new Recording.Sample.Location();
          Recording.Sample.Location.MergeDelimitedFrom(stream, instance);
          return instance;
        }

        public static Recording.Sample.Location ParseWithLength(Stream stream, int length)
        {
          Recording.Sample.Location instance = new Recording.Sample.Location();
          Recording.Sample.Location.MergeWithLength(stream, length, instance);
          return instance;
        }

        public static Recording.Sample.Location Parse(byte[] buffer)
        {
          Recording.Sample.Location instance = new Recording.Sample.Location();
          using (MemoryStream ms = new MemoryStream(buffer))
            Recording.Sample.Location.MergeFrom(ms, instance);
          return instance;
        }

        public static Recording.Sample.Location MergeFrom(byte[] buffer, Recording.Sample.Location instance)
        {
          using (MemoryStream ms = new MemoryStream(buffer))
            Recording.Sample.Location.MergeFrom(ms, instance);
          return instance;
        }

        /// <summary>
        /// There is no list to prepare here, so an empty input returns the instance untouched.
        /// </summary>
        public static Recording.Sample.Location MergeFrom(Stream stream, Recording.Sample.Location instance)
        {
          while (true)
          {
            int keyByte = stream.ReadByte();
            if (keyByte == -1)
              break;
            switch (keyByte)
            {
              case 10:
                if (instance.Stamp() == null)
                  instance.Stamp(TimeStamp.ParseDelimited(stream));
                else
                  TimeStamp.MergeDelimitedFrom(stream, instance.Stamp());
                continue;
              case 18:
                // Key 18 is field 2 with wire type 2. A later occurrence replaces the earlier
                // label.
                instance.Label(WireCodec.ReadString(stream));
                continue;
              case 26:
                // A second Position is merged into the first, field by field, through
                // Coordinate.MergeDelimitedFrom.
                if (instance.Position() == null)
                  instance.Position(Recording.Coordinate.ParseDelimited(stream));
                else
                  Recording.Coordinate.MergeDelimitedFrom(stream, instance.Position());
                continue;
              case 34:
                // Key 34 is field 4. A repeated Reading merges into the existing one, which
                // appends its notes.
                if (instance.Reading() == null)
                  instance.Reading(Recording.Sample.Location.Reading2.ParseDelimited(stream));
                else
                  Recording.Sample.Location.Reading2.MergeDelimitedFrom(stream, instance.Reading());
                continue;
              default:
                WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                if (field.FieldNumber() == 0U)
                  throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                WireCodec.SkipField(stream, field);
                continue;
            }
          }
          return instance;
        }

        /// <summary>
        /// The parent must already have consumed the key byte and must not have read the prefix,
        /// because this method reads the prefix itself.
        /// </summary>
        public static Recording.Sample.Location MergeDelimitedFrom(Stream stream, Recording.Sample.Location instance)
        {
          // Example: a prefix of 60 read when the position reaches 200 bounds the Location at 260.
          long length = WireCodec.ReadUInt32(stream);
          long limit = stream.Position + length;
          while (true)
          {
            if (stream.Position >= limit)
            {
              if (stream.Position == limit)
                break;
              throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
            }
            int keyByte = stream.ReadByte();
            if (keyByte == -1)
              throw new EndOfStreamException();
            switch (keyByte)
            {
              case 10:
                if (instance.Stamp() == null)
                  instance.Stamp(TimeStamp.ParseDelimited(stream));
                else
                  TimeStamp.MergeDelimitedFrom(stream, instance.Stamp());
                continue;
              case 18:
                instance.Label(WireCodec.ReadString(stream));
                continue;
              case 26:
                if (instance.Position() == null)
                  instance.Position(Recording.Coordinate.ParseDelimited(stream));
                else
                  Recording.Coordinate.MergeDelimitedFrom(stream, instance.Position());
                continue;
              case 34:
                if (instance.Reading() == null)
                  instance.Reading(Recording.Sample.Location.Reading2.ParseDelimited(stream));
                else
                  Recording.Sample.Location.Reading2.MergeDelimitedFrom(stream, instance.Reading());
                continue;
              default:
                WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                if (field.FieldNumber() == 0U)
                  throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                WireCodec.SkipField(stream, field);
                continue;
            }
          }
          return instance;
        }

        /// <summary>
        /// The caller supplies the length in place of a prefix. The read stops exactly at that many
        /// bytes or throws.
        /// </summary>
        public static Recording.Sample.Location MergeWithLength(Stream stream, int length, Recording.Sample.Location instance)
        {
          long limit = stream.Position + (long) length;
          while (true)
          {
            if (stream.Position >= limit)
            {
              if (stream.Position == limit)
                break;
              throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
            }
            int keyByte = stream.ReadByte();
            if (keyByte == -1)
              throw new EndOfStreamException();
            switch (keyByte)
            {
              case 10:
                if (instance.Stamp() == null)
                  instance.Stamp(TimeStamp.ParseDelimited(stream));
                else
                  TimeStamp.MergeDelimitedFrom(stream, instance.Stamp());
                continue;
              case 18:
                instance.Label(WireCodec.ReadString(stream));
                continue;
              case 26:
                if (instance.Position() == null)
                  instance.Position(Recording.Coordinate.ParseDelimited(stream));
                else
                  Recording.Coordinate.MergeDelimitedFrom(stream, instance.Position());
                continue;
              case 34:
                if (instance.Reading() == null)
                  instance.Reading(Recording.Sample.Location.Reading2.ParseDelimited(stream));
                else
                  Recording.Sample.Location.Reading2.MergeDelimitedFrom(stream, instance.Reading());
                continue;
              default:
                WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                if (field.FieldNumber() == 0U)
                  throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                WireCodec.SkipField(stream, field);
                continue;
            }
          }
          return instance;
        }

        /// <summary>
        /// The order of the checks decides what reaches the stream. A null Stamp throws before
        /// anything is written, but a null Label throws after key 10 and the stamp are already out.
        /// </summary>
        public static void WriteTo(Stream stream, Recording.Sample.Location instance)
        {
          // The first of two required-field checks in this method.
          if (instance.Stamp() == null)
            throw new ArgumentNullException(Strings.ErrorMessages.StringAt34(), Strings.ErrorMessages.StringAt32());
          stream.WriteByte(10);
          using (MemoryStream ms = new MemoryStream())
          {
            TimeStamp.WriteTo(ms, instance.Stamp());
            uint length = (uint) ms.Length;
            WireCodec.WriteUInt32(stream, length);
            stream.Write(ms.GetBuffer(), 0, (int) length);
          }
          // By this point key 10 and the stamp body are already on the stream.
          if (instance.Label() == null)
            throw new ArgumentNullException(Strings.ErrorMessages.StringAt35(), Strings.ErrorMessages.StringAt32());
          stream.WriteByte(18);
          // The label is turned into UTF-8 before WireCodec.WriteBytes sees it, so byte counts
          // differ from character counts: "café" is four characters but five bytes.
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Label()));
          // Position is optional, so a Location without one carries no key 26 at all.
          if (instance.Position() != null)
          {
            stream.WriteByte(26);
            using (MemoryStream ms = new MemoryStream())
            {
              Recording.Coordinate.WriteTo(ms, instance.Position());
              uint length = (uint) ms.Length;
              WireCodec.WriteUInt32(stream, length);
              stream.Write(ms.GetBuffer(), 0, (int) length);
            }
          }
          // Reading is the last field, so null ends the write here.
          if (instance.Reading() == null)
            return;
          stream.WriteByte(34);
          using (MemoryStream ms = new MemoryStream())
          {
            Recording.Sample.Location.Reading2.WriteTo(ms, instance.Reading());
            uint length = (uint) ms.Length;
            WireCodec.WriteUInt32(stream, length);
            stream.Write(ms.GetBuffer(), 0, (int) length);
          }
        }

        /// <summary>
        /// Throws for a missing Stamp or Label; with a scratch stream, a partial write stays inside
        /// this method.
        /// </summary>
        public static byte[] ToByteArray(Recording.Sample.Location instance)
        {
          using (MemoryStream ms = new MemoryStream())
          {
            Recording.Sample.Location.WriteTo(ms, instance);
            return ms.ToArray();
          }
        }

        /// <summary>
        /// Builds the body in memory first, so a failing required-field check leaves the target
        /// stream unchanged.
        /// </summary>
        public static void WriteDelimitedTo(Stream stream, Recording.Sample.Location instance)
        {
          byte[] data = Recording.Sample.Location.ToByteArray(instance);
          WireCodec.WriteUInt32(stream, (uint) data.Length);
          stream.Write(data, 0, data.Length);
        }

        public Location()
        {
        }

        /// <summary>
        /// Holds Category under key 8 (field 1, wire type 0), an optional Detail2 under key 18 and
        /// a repeated Note list under key 26. Category is written every time, so a reading with no
        /// category set goes out as Unspecified, 0.
        /// </summary>
        internal class Reading2
        {
          /// <summary>
          /// Defaults to Unspecified, 0, on a new instance.
          /// </summary>
          private Reading2.ReadingKind category;
          /// <summary>
          /// Written only when set; a repeated key 18 merges into it.
          /// </summary>
          private Reading2.Detail2 detail;
          /// <summary>
          /// The Merge methods turn null into an empty list before reading.
          /// </summary>
          private List<Reading2.Note> notes;
          [global::System.Runtime.CompilerServices.SpecialName]
          public Reading2.ReadingKind Category()
          {
            return this.category;
          }

          [global::System.Runtime.CompilerServices.SpecialName]
          public void Category(Reading2.ReadingKind value)
          {
            this.category = value;
          }

          [global::System.Runtime.CompilerServices.SpecialName]
          public Reading2.Detail2 Detail()
          {
            return this.detail;
          }

          [global::System.Runtime.CompilerServices.SpecialName]
          public void Detail(Reading2.Detail2 value)
          {
            this.detail = value;
          }

          [global::System.Runtime.CompilerServices.SpecialName]
          public List<Reading2.Note> Notes()
          {
            return this.notes;
          }

          [global::System.Runtime.CompilerServices.SpecialName]
          public void Notes(List<Reading2.Note> value)
          {
            this.notes = value;
          }

          public static Recording.Sample.Location.Reading2 Parse(Stream stream)
          {
            Recording.Sample.Location.Reading2 instance = new Recording.Sample.Location.Reading2();
            Recording.Sample.Location.Reading2.MergeFrom(stream, instance);
            return instance;
          }

          /// <summary>
          /// Location uses this for key 34 when it holds no Reading yet.
          /// </summary>
          public static Recording.Sample.Location.Reading2 ParseDelimited(Stream stream)
          {
            Recording.Sample.Location.Reading2 instance = new Recording.Sample.Location.Reading2();
            Recording.Sample.Location.Reading2.MergeDelimitedFrom(stream, instance);
            return instance;
          }

          public static Recording.Sample.Location.Reading2 ParseWithLength(Stream stream, int length)
          {
            Recording.Sample.Location.Reading2 instance = new Recording.Sample.Location.Reading2();
            Recording.Sample.Location.Reading2.MergeWithLength(stream, length, instance);
            return instance;
          }

          public static Recording.Sample.Location.Reading2 Parse(byte[] buffer)
          {
            Recording.Sample.Location.Reading2 instance = new Recording.Sample.Location.Reading2();
            using (MemoryStream ms = new MemoryStream(buffer))
              Recording.Sample.Location.Reading2.MergeFrom(ms, instance);
            return instance;
          }

          public static Recording.Sample.Location.Reading2 MergeFrom(byte[] buffer, Recording.Sample.Location.Reading2 instance)
          {
            using (MemoryStream ms = new MemoryStream(buffer))
              Recording.Sample.Location.Reading2.MergeFrom(ms, instance);
            return instance;
          }

          /// <summary>
          /// Reads to the end of the stream after making sure Notes is non-null.
          /// </summary>
          public static Recording.Sample.Location.Reading2 MergeFrom(Stream stream, Recording.Sample.Location.Reading2 instance)
          {
            // Keeps an existing list, so a merge appends notes rather than replacing them.
            if (instance.Notes() == null)
              instance.Notes(new List<Reading2.Note>());
            while (true)
            {
              int keyByte = stream.ReadByte();
              if (keyByte == -1)
                break;
              switch (keyByte)
              {
                case 8:
                  // The 64-bit value is cast straight to ReadingKind with no range check, so a
                  // value such as 7 is stored even though only 0 and 1 are named.
                  instance.Category((Reading2.ReadingKind) WireCodec.ReadUInt64(stream));
                  continue;
                case 18:
                  // A second Detail2 merges into the first: numbers and strings it carries
                  // overwrite, and the rest stay.
                  if (instance.Detail() == null)
                    instance.Detail(Reading2.Detail2.ParseDelimited(stream));
                  else
                    Reading2.Detail2.MergeDelimitedFrom(stream, instance.Detail());
                  continue;
                case 26:
                  // Each Note body is read through Note.ParseDelimited, which consumes its own
                  // prefix.
                  instance.Notes().Add(Reading2.Note.ParseDelimited(stream));
                  continue;
                default:
                  WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                  if (field.FieldNumber() == 0U)
                    throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                  WireCodec.SkipField(stream, field);
                  continue;
              }
            }
            return instance;
          }

          /// <summary>
          /// Used when a Location carries key 34. The notes list is prepared before the prefix is
          /// read.
          /// </summary>
          public static Recording.Sample.Location.Reading2 MergeDelimitedFrom(Stream stream, Recording.Sample.Location.Reading2 instance)
          {
            if (instance.Notes() == null)
              instance.Notes(new List<Reading2.Note>());
            long length = WireCodec.ReadUInt32(stream);
            long limit = stream.Position + length;
            while (true)
            {
              if (stream.Position >= limit)
              {
                if (stream.Position == limit)
                  break;
                throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
              }
              int keyByte = stream.ReadByte();
              if (keyByte == -1)
                throw new EndOfStreamException();
              switch (keyByte)
              {
                case 8:
                  instance.Category((Reading2.ReadingKind) WireCodec.ReadUInt64(stream));
                  continue;
                case 18:
                  if (instance.Detail() == null)
                    instance.Detail(Reading2.Detail2.ParseDelimited(stream));
                  else
                    Reading2.Detail2.MergeDelimitedFrom(stream, instance.Detail());
                  continue;
                case 26:
                  instance.Notes().Add(Reading2.Note.ParseDelimited(stream));
                  continue;
                default:
                  WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                  if (field.FieldNumber() == 0U)
                    throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                  WireCodec.SkipField(stream, field);
                  continue;
              }
            }
            return instance;
          }

          /// <summary>
          /// Same dispatch with an explicit length. A zero length returns at once, with only the
          /// Notes list set up.
          /// </summary>
          public static Recording.Sample.Location.Reading2 MergeWithLength(Stream stream, int length, Recording.Sample.Location.Reading2 instance)
          {
            if (instance.Notes() == null)
              instance.Notes(new List<Reading2.Note>());
            long limit = stream.Position + (long) length;
            while (true)
            {
              if (stream.Position >= limit)
              {
                if (stream.Position == limit)
                  break;
                throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
              }
              int keyByte = stream.ReadByte();
              if (keyByte == -1)
                throw new EndOfStreamException();
              switch (keyByte)
              {
                case 8:
                  instance.Category((Reading2.ReadingKind) WireCodec.ReadUInt64(stream));
                  continue;
                case 18:
                  if (instance.Detail() == null)
                    instance.Detail(Reading2.Detail2.ParseDelimited(stream));
                  else
                    Reading2.Detail2.MergeDelimitedFrom(stream, instance.Detail());
                  continue;
                case 26:
                  instance.Notes().Add(Reading2.Note.ParseDelimited(stream));
                  continue;
                default:
                  WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                  if (field.FieldNumber() == 0U)
                    throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                  WireCodec.SkipField(stream, field);
                  continue;
              }
            }
            return instance;
          }

          /// <summary>
          /// Nothing here is required: Category always goes out, Detail only when set, and each
          /// Note with its own length prefix.
          /// </summary>
          public static void WriteTo(Stream stream, Recording.Sample.Location.Reading2 instance)
          {
            stream.WriteByte(8);
            // The enum's underlying int is widened to ulong for WriteUInt64; the readers reverse
            // this with a cast from ReadUInt64.
            WireCodec.WriteUInt64(stream, (ulong) instance.Category());
            if (instance.Detail() != null)
            {
              stream.WriteByte(18);
              using (MemoryStream ms = new MemoryStream())
              {
                Reading2.Detail2.WriteTo(ms, instance.Detail());
                uint length = (uint) ms.Length;
                WireCodec.WriteUInt32(stream, length);
                stream.Write(ms.GetBuffer(), 0, (int) length);
              }
            }
            // A null list and an empty list both end the write here.
            if (instance.Notes() == null)
              return;
            // If a note has a null Title, Note.WriteTo throws after key 26 for that note is
            // already on the outer stream.
            foreach (Reading2.Note note in instance.Notes())
            {
              stream.WriteByte(26);
              using (MemoryStream ms = new MemoryStream())
              {
                Reading2.Note.WriteTo(ms, note);
                uint length = (uint) ms.Length;
                WireCodec.WriteUInt32(stream, length);
                stream.Write(ms.GetBuffer(), 0, (int) length);
              }
            }
          }

          public static byte[] ToByteArray(Recording.Sample.Location.Reading2 instance)
          {
            using (MemoryStream ms = new MemoryStream())
            {
              Recording.Sample.Location.Reading2.WriteTo(ms, instance);
              return ms.ToArray();
            }
          }

          public static void WriteDelimitedTo(Stream stream, Recording.Sample.Location.Reading2 instance)
          {
            byte[] data = Recording.Sample.Location.Reading2.ToByteArray(instance);
            WireCodec.WriteUInt32(stream, (uint) data.Length);
            stream.Write(data, 0, data.Length);
          }

          public Reading2()
          {
          }

          /// <summary>
          /// Has seven fields. Name (key 10) and Comment (key 58, field 7) are strings written only
          /// when non-null. The five numbers under keys 16 to 48 (fields 2 to 6, wire type 0) are
          /// written every time, zeros included.
          /// </summary>
          internal class Detail2
          {
            /// <summary>
            /// Optional; it stays null after a parse that has no key 10.
            /// </summary>
            private string name;
            /// <summary>
            /// Key 16 is field 2 with wire type 0.
            /// </summary>
            private uint precision;
            private uint resolution;
            private uint interval;
            private uint delay;
            private int sequence;
            /// <summary>
            /// Field 7 with wire type 2: 7 × 8 + 2 = 58.
            /// </summary>
            private string comment;
            [global::System.Runtime.CompilerServices.SpecialName]
            public string Name()
            {
              return this.name;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public void Name(string value)
            {
              this.name = value;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public uint Precision()
            {
              return this.precision;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public void Precision(uint value)
            {
              this.precision = value;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public uint Resolution()
            {
              return this.resolution;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public void Resolution(uint value)
            {
              this.resolution = value;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public uint Interval()
            {
              return this.interval;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public void Interval(uint value)
            {
              this.interval = value;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public uint Delay()
            {
              return this.delay;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public void Delay(uint value)
            {
              this.delay = value;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public int Sequence()
            {
              return this.sequence;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public void Sequence(int value)
            {
              this.sequence = value;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public string Comment()
            {
              return this.comment;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public void Comment(string value)
            {
              this.comment = value;
            }

            public static Reading2.Detail2 Parse(Stream stream)
            {
              Reading2.Detail2 instance = new Reading2.Detail2();
              Reading2.Detail2.MergeFrom(stream, instance);
              return instance;
            }

            /// <summary>
            /// Reading2 calls this for key 18 when it has no Detail yet.
            /// </summary>
            public static Reading2.Detail2 ParseDelimited(Stream stream)
            {
              Reading2.Detail2 instance = new Reading2.Detail2();
              Reading2.Detail2.MergeDelimitedFrom(stream, instance);
              return instance;
            }

            public static Reading2.Detail2 ParseWithLength(Stream stream, int length)
            {
              Reading2.Detail2 instance = new Reading2.Detail2();
              Reading2.Detail2.MergeWithLength(stream, length, instance);
              return instance;
            }

            public static Reading2.Detail2 Parse(byte[] buffer)
            {
              Reading2.Detail2 instance = new Reading2.Detail2();
              using (MemoryStream ms = new MemoryStream(buffer))
                Reading2.Detail2.MergeFrom(ms, instance);
              return instance;
            }

            public static Reading2.Detail2 MergeFrom(byte[] buffer, Reading2.Detail2 instance)
            {
              using (MemoryStream ms = new MemoryStream(buffer))
                Reading2.Detail2.MergeFrom(ms, instance);
              return instance;
            }

            /// <summary>
            /// No required fields are checked on read, so a Detail2 with no Name keeps a null Name.
            /// </summary>
            public static Reading2.Detail2 MergeFrom(Stream stream, Reading2.Detail2 instance)
            {
              while (true)
              {
                int keyByte = stream.ReadByte();
                if (keyByte == -1)
                  break;
                switch (keyByte)
                {
                  case 10:
                    // Key 10 replaces any earlier Name; strings are not merged.
                    instance.Name(WireCodec.ReadString(stream));
                    continue;
                  case 16:
                    instance.Precision(WireCodec.ReadUInt32(stream));
                    continue;
                  case 24:
                    instance.Resolution(WireCodec.ReadUInt32(stream));
                    continue;
                  case 32:
                    instance.Interval(WireCodec.ReadUInt32(stream));
                    continue;
                  case 40:
                    instance.Delay(WireCodec.ReadUInt32(stream));
                    continue;
                  case 48:
                    // Sequence is read through a different helper than the unsigned fields, and
                    // WriteTo writes it through the matching WireCodec.WriteInt32. Keep both sides
                    // in step.
                    instance.Sequence(WireCodec.ReadInt32(stream));
                    continue;
                  case 58:
                    instance.Comment(WireCodec.ReadString(stream));
                    continue;
                  default:
                    WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                    if (field.FieldNumber() == 0U)
                      throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                    WireCodec.SkipField(stream, field);
                    continue;
                }
              }
              return instance;
            }

            /// <summary>
            /// Reading2 calls this for key 18 data when a Detail already exists. Later numbers
            /// overwrite, and a later Name or Comment replaces the earlier one.
            /// </summary>
            public static Reading2.Detail2 MergeDelimitedFrom(Stream stream, Reading2.Detail2 instance)
            {
              // Example: a prefix of 12 read when the position reaches 50 sets the limit to 62.
              long length = WireCodec.ReadUInt32(stream);
              long limit = stream.Position + length;
              while (true)
              {
                if (stream.Position >= limit)
                {
                  if (stream.Position == limit)
                    break;
                  throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
                }
                int keyByte = stream.ReadByte();
                if (keyByte == -1)
                  throw new EndOfStreamException();
                switch (keyByte)
                {
                  case 10:
                    instance.Name(WireCodec.ReadString(stream));
                    continue;
                  case 16:
                    instance.Precision(WireCodec.ReadUInt32(stream));
                    continue;
                  case 24:
                    instance.Resolution(WireCodec.ReadUInt32(stream));
                    continue;
                  case 32:
                    instance.Interval(WireCodec.ReadUInt32(stream));
                    continue;
                  case 40:
                    instance.Delay(WireCodec.ReadUInt32(stream));
                    continue;
                  case 48:
                    instance.Sequence(WireCodec.ReadInt32(stream));
                    continue;
                  case 58:
                    instance.Comment(WireCodec.ReadString(stream));
                    continue;
                  default:
                    WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                    if (field.FieldNumber() == 0U)
                      throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                    WireCodec.SkipField(stream, field);
                    continue;
                }
              }
              return instance;
            }

            /// <summary>
            /// The caller supplies the body length and must not have read into the body.
            /// </summary>
            public static Reading2.Detail2 MergeWithLength(Stream stream, int length, Reading2.Detail2 instance)
            {
              long limit = stream.Position + (long) length;
              while (true)
              {
                if (stream.Position >= limit)
                {
                  if (stream.Position == limit)
                    break;
                  throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
                }
                int keyByte = stream.ReadByte();
                if (keyByte == -1)
                  throw new EndOfStreamException();
                switch (keyByte)
                {
                  case 10:
                    instance.Name(WireCodec.ReadString(stream));
                    continue;
                  case 16:
                    instance.Precision(WireCodec.ReadUInt32(stream));
                    continue;
                  case 24:
                    instance.Resolution(WireCodec.ReadUInt32(stream));
                    continue;
                  case 32:
                    instance.Interval(WireCodec.ReadUInt32(stream));
                    continue;
                  case 40:
                    instance.Delay(WireCodec.ReadUInt32(stream));
                    continue;
                  case 48:
                    instance.Sequence(WireCodec.ReadInt32(stream));
                    continue;
                  case 58:
                    instance.Comment(WireCodec.ReadString(stream));
                    continue;
                  default:
                    WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                    if (field.FieldNumber() == 0U)
                      throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                    WireCodec.SkipField(stream, field);
                    continue;
                }
              }
              return instance;
            }

            /// <summary>
            /// Nothing here throws for null: Name and Comment are skipped when null, and the
            /// numbers always go out.
            /// </summary>
            public static void WriteTo(Stream stream, Reading2.Detail2 instance)
            {
              // Name is the first field, so a Detail2 without a Name starts with key 16.
              if (instance.Name() != null)
              {
                stream.WriteByte(10);
                WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Name()));
              }
              // The five numbers from Precision to Sequence are written whether or not they are 0.
              stream.WriteByte(16);
              WireCodec.WriteUInt32(stream, instance.Precision());
              stream.WriteByte(24);
              WireCodec.WriteUInt32(stream, instance.Resolution());
              stream.WriteByte(32);
              WireCodec.WriteUInt32(stream, instance.Interval());
              stream.WriteByte(40);
              WireCodec.WriteUInt32(stream, instance.Delay());
              stream.WriteByte(48);
              // Written with WireCodec.WriteInt32. Reading uses WireCodec.ReadInt32,
              // and the two must stay paired.
              WireCodec.WriteInt32(stream, instance.Sequence());
              // Comment is the last field, so null ends the write here.
              if (instance.Comment() == null)
                return;
              stream.WriteByte(58);
              WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Comment()));
            }

            public static byte[] ToByteArray(Reading2.Detail2 instance)
            {
              using (MemoryStream ms = new MemoryStream())
              {
                Reading2.Detail2.WriteTo(ms, instance);
                return ms.ToArray();
              }
            }

            /// <summary>
            /// Reading2.WriteTo writes its own prefix through a scratch stream instead of calling
            /// this, but the resulting layout is the same: length, then body.
            /// </summary>
            public static void WriteDelimitedTo(Stream stream, Reading2.Detail2 instance)
            {
              byte[] data = Reading2.Detail2.ToByteArray(instance);
              WireCodec.WriteUInt32(stream, (uint) data.Length);
              stream.Write(data, 0, data.Length);
            }

            public Detail2()
            {
            }
          }

          /// <summary>
          /// Title under key 10 is required on write. Level under key 16 (field 2, wire type 0) is
          /// always written, and Text under key 26 is optional.
          /// </summary>
          internal class Note
          {
            /// <summary>
            /// Required by WriteTo, which checks it before writing anything.
            /// </summary>
            private string title;
            /// <summary>
            /// A signed number carried through the Int32 helpers.
            /// </summary>
            private int level;
            /// <summary>
            /// Optional; it is written only when non-null.
            /// </summary>
            private string text;
            [global::System.Runtime.CompilerServices.SpecialName]
            public string Title()
            {
              return this.title;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public void Title(string value)
            {
              this.title = value;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public int Level()
            {
              return this.level;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public void Level(int value)
            {
              this.level = value;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public string Text()
            {
              return this.text;
            }

            [global::System.Runtime.CompilerServices.SpecialName]
            public void Text(string value)
            {
              this.text = value;
            }

            public static Reading2.Note Parse(Stream stream)
            {
              Reading2.Note instance = new Reading2.Note();
              Reading2.Note.MergeFrom(stream, instance);
              return instance;
            }

            /// <summary>
            /// Reading2 calls this for every key 26, so each note on the wire becomes its own
            /// instance.
            /// </summary>
            public static Reading2.Note ParseDelimited(Stream stream)
            {
              Reading2.Note instance = new Reading2.Note();
              Reading2.Note.MergeDelimitedFrom(stream, instance);
              return instance;
            }

            public static Reading2.Note ParseWithLength(Stream stream, int length)
            {
              Reading2.Note instance = new Reading2.Note();
              Reading2.Note.MergeWithLength(stream, length, instance);
              return instance;
            }

            public static Reading2.Note Parse(byte[] buffer)
            {
              Reading2.Note instance = new Reading2.Note();
              using (MemoryStream ms = new MemoryStream(buffer))
                Reading2.Note.MergeFrom(ms, instance);
              return instance;
            }

            public static Reading2.Note MergeFrom(byte[] buffer, Reading2.Note instance)
            {
              using (MemoryStream ms = new MemoryStream(buffer))
                Reading2.Note.MergeFrom(ms, instance);
              return instance;
            }

            /// <summary>
            /// Reads to the end of the stream. A missing Title is not an error when reading, only
            /// when writing.
            /// </summary>
            public static Reading2.Note MergeFrom(Stream stream, Reading2.Note instance)
            {
              while (true)
              {
                int keyByte = stream.ReadByte();
                if (keyByte == -1)
                  break;
                switch (keyByte)
                {
                  case 10:
                    // A later key 10 replaces the earlier title.
                    instance.Title(WireCodec.ReadString(stream));
                    continue;
                  case 16:
                    instance.Level(WireCodec.ReadInt32(stream));
                    continue;
                  case 26:
                    instance.Text(WireCodec.ReadString(stream));
                    continue;
                  default:
                    WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                    if (field.FieldNumber() == 0U)
                      throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                    WireCodec.SkipField(stream, field);
                    continue;
                }
              }
              return instance;
            }

            /// <summary>
            /// Called for each note within a Reading2. The prefix bounds the note so that its Text
            /// cannot run into the next note.
            /// </summary>
            public static Reading2.Note MergeDelimitedFrom(Stream stream, Reading2.Note instance)
            {
              long length = WireCodec.ReadUInt32(stream);
              long limit = stream.Position + length;
              while (true)
              {
                if (stream.Position >= limit)
                {
                  if (stream.Position == limit)
                    break;
                  throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
                }
                int keyByte = stream.ReadByte();
                if (keyByte == -1)
                  throw new EndOfStreamException();
                switch (keyByte)
                {
                  case 10:
                    instance.Title(WireCodec.ReadString(stream));
                    continue;
                  case 16:
                    instance.Level(WireCodec.ReadInt32(stream));
                    continue;
                  case 26:
                    instance.Text(WireCodec.ReadString(stream));
                    continue;
                  default:
                    WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                    if (field.FieldNumber() == 0U)
                      throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                    WireCodec.SkipField(stream, field);
                    continue;
                }
              }
              return instance;
            }

            /// <summary>
            /// Same dispatch with an explicit length. A zero length leaves the note as it was.
            /// </summary>
            public static Reading2.Note MergeWithLength(Stream stream, int length, Reading2.Note instance)
            {
              long limit = stream.Position + (long) length;
              while (true)
              {
                if (stream.Position >= limit)
                {
                  if (stream.Position == limit)
                    break;
                  throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
                }
                int keyByte = stream.ReadByte();
                if (keyByte == -1)
                  throw new EndOfStreamException();
                switch (keyByte)
                {
                  case 10:
                    instance.Title(WireCodec.ReadString(stream));
                    continue;
                  case 16:
                    instance.Level(WireCodec.ReadInt32(stream));
                    continue;
                  case 26:
                    instance.Text(WireCodec.ReadString(stream));
                    continue;
                  default:
                    WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                    if (field.FieldNumber() == 0U)
                      throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                    WireCodec.SkipField(stream, field);
                    continue;
                }
              }
              return instance;
            }

            /// <summary>
            /// When called from Reading2.WriteTo the target is a scratch MemoryStream, and a thrown
            /// exception stops the whole Reading2 write part-way.
            /// </summary>
            public static void WriteTo(Stream stream, Reading2.Note instance)
            {
              // Runs before any byte is written, so a note without a title leaves its target
              // stream unchanged.
              if (instance.Title() == null)
                throw new ArgumentNullException(Strings.ErrorMessages.StringAt36(), Strings.ErrorMessages.StringAt32());
              stream.WriteByte(10);
              WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Title()));
              stream.WriteByte(16);
              // Level pairs with WireCodec.ReadInt32 on the read side, as Sequence does in Detail2.
              WireCodec.WriteInt32(stream, instance.Level());
              // Text is the last field, so null ends the write here.
              if (instance.Text() == null)
                return;
              stream.WriteByte(26);
              WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Text()));
            }

            public static byte[] ToByteArray(Reading2.Note instance)
            {
              using (MemoryStream ms = new MemoryStream())
              {
                Reading2.Note.WriteTo(ms, instance);
                return ms.ToArray();
              }
            }

            /// <summary>
            /// Builds the body in memory before writing the prefix, so a missing Title leaves the
            /// target stream unchanged.
            /// </summary>
            public static void WriteDelimitedTo(Stream stream, Reading2.Note instance)
            {
              byte[] data = Reading2.Note.ToByteArray(instance);
              WireCodec.WriteUInt32(stream, (uint) data.Length);
              stream.Write(data, 0, data.Length);
            }

            public Note()
            {
            }
          }

          /// <summary>
          /// Only 0 and 1 are named, but the readers cast any 64-bit value into this type without
          /// checking.
          /// </summary>
          public enum ReadingKind
          {
            /// <summary>
            /// The value of a new Reading2, and what WriteTo sends when Category was never set.
            /// </summary>
            Unspecified = 0,
            Specified = 1,
          }
        }
      }

      /// <summary>
      /// Start and End (keys 8 and 16) and Kind (key 24) are written every time. Label (key 34),
      /// Description (key 42) and Position (key 50, a Coordinate) are written only when set. No
      /// field is required.
      /// </summary>
      internal class Annotation
      {
        /// <summary>
        /// Key 8, wire type 0, written even when 0.
        /// </summary>
        private ulong start;
        private ulong end;
        /// <summary>
        /// A new Annotation has Kind 0, which is no named AnnotationKind member; WriteTo still
        /// writes it as 0.
        /// </summary>
        private Recording.Sample.Annotation.AnnotationKind kind;
        private string label;
        private string description;
        /// <summary>
        /// Field 6 with wire type 2: 6 × 8 + 2 = 50.
        /// </summary>
        private Recording.Coordinate position;
        [global::System.Runtime.CompilerServices.SpecialName]
        public ulong Start()
        {
          return this.start;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void Start(ulong value)
        {
          this.start = value;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public ulong End()
        {
          return this.end;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void End(ulong value)
        {
          this.end = value;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public Recording.Sample.Annotation.AnnotationKind Kind()
        {
          return this.kind;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void Kind(Recording.Sample.Annotation.AnnotationKind value)
        {
          this.kind = value;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public string Label()
        {
          return this.label;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void Label(string value)
        {
          this.label = value;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public string Description()
        {
          return this.description;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void Description(string value)
        {
          this.description = value;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public Recording.Coordinate Position()
        {
          return this.position;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void Position(Recording.Coordinate value)
        {
          this.position = value;
        }

        public static Recording.Sample.Annotation Parse(Stream stream)
        {
          Recording.Sample.Annotation instance = new Recording.Sample.Annotation();
          Recording.Sample.Annotation.MergeFrom(stream, instance);
          return instance;
        }

        /// <summary>
        /// Sample calls this for every key 26, so each annotation becomes a fresh instance.
        /// </summary>
        public static Recording.Sample.Annotation ParseDelimited(Stream stream)
        {
          Recording.Sample.Annotation instance = new Recording.Sample.Annotation();
          Recording.Sample.Annotation.MergeDelimitedFrom(stream, instance);
          return instance;
        }

        public static Recording.Sample.Annotation ParseWithLength(Stream stream, int length)
        {
          Recording.Sample.Annotation instance = new Recording.Sample.Annotation();
          Recording.Sample.Annotation.MergeWithLength(stream, length, instance);
          return instance;
        }

        public static Recording.Sample.Annotation Parse(byte[] buffer)
        {
          Recording.Sample.Annotation instance = new Recording.Sample.Annotation();
          using (MemoryStream ms = new MemoryStream(buffer))
            Recording.Sample.Annotation.MergeFrom(ms, instance);
          return instance;
        }

        public static Recording.Sample.Annotation MergeFrom(byte[] buffer, Recording.Sample.Annotation instance)
        {
          using (MemoryStream ms = new MemoryStream(buffer))
            Recording.Sample.Annotation.MergeFrom(ms, instance);
          return instance;
        }

        /// <summary>
        /// Reads to the end of the stream. There is no list and no required field, so empty input
        /// leaves every field at its default.
        /// </summary>
        public static Recording.Sample.Annotation MergeFrom(Stream stream, Recording.Sample.Annotation instance)
        {
          while (true)
          {
            int keyByte = stream.ReadByte();
            if (keyByte == -1)
              break;
            switch (keyByte)
            {
              case 8:
                // A later key 8 overwrites Start; the same holds for End under key 16.
                instance.Start(WireCodec.ReadUInt64(stream));
                continue;
              case 16:
                instance.End(WireCodec.ReadUInt64(stream));
                continue;
              case 24:
                // No range check is made: any value is stored, whether or not AnnotationKind names
                // it.
                instance.Kind((Recording.Sample.Annotation.AnnotationKind) WireCodec.ReadUInt64(stream));
                continue;
              case 34:
                // Field 4 with wire type 2: 4 × 8 + 2 = 34.
                instance.Label(WireCodec.ReadString(stream));
                continue;
              case 42:
                instance.Description(WireCodec.ReadString(stream));
                continue;
              case 50:
                // A second Position merges into the first through Coordinate.MergeDelimitedFrom.
                if (instance.Position() == null)
                  instance.Position(Recording.Coordinate.ParseDelimited(stream));
                else
                  Recording.Coordinate.MergeDelimitedFrom(stream, instance.Position());
                continue;
              default:
                WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                if (field.FieldNumber() == 0U)
                  throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                WireCodec.SkipField(stream, field);
                continue;
            }
          }
          return instance;
        }

        /// <summary>
        /// Called from Sample for each key 26. It reads the prefix itself, and the parent must
        /// already have consumed the key byte.
        /// </summary>
        public static Recording.Sample.Annotation MergeDelimitedFrom(Stream stream, Recording.Sample.Annotation instance)
        {
          long length = WireCodec.ReadUInt32(stream);
          long limit = stream.Position + length;
          while (true)
          {
            if (stream.Position >= limit)
            {
              if (stream.Position == limit)
                break;
              throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
            }
            int keyByte = stream.ReadByte();
            if (keyByte == -1)
              throw new EndOfStreamException();
            switch (keyByte)
            {
              case 8:
                instance.Start(WireCodec.ReadUInt64(stream));
                continue;
              case 16:
                instance.End(WireCodec.ReadUInt64(stream));
                continue;
              case 24:
                instance.Kind((Recording.Sample.Annotation.AnnotationKind) WireCodec.ReadUInt64(stream));
                continue;
              case 34:
                instance.Label(WireCodec.ReadString(stream));
                continue;
              case 42:
                instance.Description(WireCodec.ReadString(stream));
                continue;
              case 50:
                if (instance.Position() == null)
                  instance.Position(Recording.Coordinate.ParseDelimited(stream));
                else
                  Recording.Coordinate.MergeDelimitedFrom(stream, instance.Position());
                continue;
              default:
                WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                if (field.FieldNumber() == 0U)
                  throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                WireCodec.SkipField(stream, field);
                continue;
            }
          }
          return instance;
        }

        /// <summary>
        /// Same dispatch with an explicit length. A negative length makes the first limit check
        /// throw InvalidOperationException.
        /// </summary>
        public static Recording.Sample.Annotation MergeWithLength(Stream stream, int length, Recording.Sample.Annotation instance)
        {
          long limit = stream.Position + (long) length;
          while (true)
          {
            if (stream.Position >= limit)
            {
              if (stream.Position == limit)
                break;
              throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
            }
            int keyByte = stream.ReadByte();
            if (keyByte == -1)
              throw new EndOfStreamException();
            switch (keyByte)
            {
              case 8:
                instance.Start(WireCodec.ReadUInt64(stream));
                continue;
              case 16:
                instance.End(WireCodec.ReadUInt64(stream));
                continue;
              case 24:
                instance.Kind((Recording.Sample.Annotation.AnnotationKind) WireCodec.ReadUInt64(stream));
                continue;
              case 34:
                instance.Label(WireCodec.ReadString(stream));
                continue;
              case 42:
                instance.Description(WireCodec.ReadString(stream));
                continue;
              case 50:
                if (instance.Position() == null)
                  instance.Position(Recording.Coordinate.ParseDelimited(stream));
                else
                  Recording.Coordinate.MergeDelimitedFrom(stream, instance.Position());
                continue;
              default:
                WireField field = WireCodec.ReadKey((byte) keyByte, stream);
                if (field.FieldNumber() == 0U)
                  throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                WireCodec.SkipField(stream, field);
                continue;
            }
          }
          return instance;
        }

        /// <summary>
        /// Nothing here throws for null. The three numbers always go out, and the strings and
        /// Position only when set.
        /// </summary>
        public static void WriteTo(Stream stream, Recording.Sample.Annotation instance)
        {
          // Start, End and Kind take three one-byte keys and three WireCodec values, whatever
          // their contents.
          stream.WriteByte(8);
          WireCodec.WriteUInt64(stream, instance.Start());
          stream.WriteByte(16);
          WireCodec.WriteUInt64(stream, instance.End());
          stream.WriteByte(24);
          // The enum's int value is widened to ulong. A Kind of 0 is written as 0.
          WireCodec.WriteUInt64(stream, (ulong) instance.Kind());
          // Like Description below, Label is encoded as UTF-8 before it reaches
          // WireCodec.WriteBytes.
          if (instance.Label() != null)
          {
            stream.WriteByte(34);
            WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Label()));
          }
          if (instance.Description() != null)
          {
            stream.WriteByte(42);
            WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Description()));
          }
          // Position is the last field, so null ends the write here.
          if (instance.Position() == null)
            return;
          stream.WriteByte(50);
          using (MemoryStream ms = new MemoryStream())
          {
            Recording.Coordinate.WriteTo(ms, instance.Position());
            uint length = (uint) ms.Length;
            WireCodec.WriteUInt32(stream, length);
            stream.Write(ms.GetBuffer(), 0, (int) length);
          }
        }

        /// <summary>
        /// The result holds no length prefix; WriteDelimitedTo adds one.
        /// </summary>
        public static byte[] ToByteArray(Recording.Sample.Annotation instance)
        {
          using (MemoryStream ms = new MemoryStream())
          {
            Recording.Sample.Annotation.WriteTo(ms, instance);
            return ms.ToArray();
          }
        }

        /// <summary>
        /// Writes the body length and then the body, the layout that ParseDelimited expects.
        /// </summary>
        public static void WriteDelimitedTo(Stream stream, Recording.Sample.Annotation instance)
        {
          byte[] data = Recording.Sample.Annotation.ToByteArray(instance);
          WireCodec.WriteUInt32(stream, (uint) data.Length);
          stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Computes the size without serializing. It adds the UTF-8 byte counts of Label and
        /// Description to a fixed 17 and does not look at Position.
        /// </summary>
        internal int ComputeSize()
        {
          // Example: Label "ab" and Description "xyz" give 17 + 2 + 3 = 22, and with both null the
          // result is 17.
          int size = 17 + (this.Label() != null ? Encoding.UTF8.GetByteCount(this.Label()) : 0);
          if (this.Description() != null)
            size += Encoding.UTF8.GetByteCount(this.Description());
          return size;
        }

        public Annotation()
        {
        }

        /// <summary>
        /// Values run from 1 to 10, with no member for 0.
        /// </summary>
        public enum AnnotationKind
        {
          First = 1,
          FirstAlt = 2,
          Second = 3,
          SecondAlt = 4,
          Third = 5,
          ThirdAlt = 6,
          Fourth = 7,
          FourthAlt = 8,
          Fifth = 9,
          FifthAlt = 10,
        }
      }
    }

    /// <summary>
    /// Has twenty-two fields. Fields 1 to 15 have single-byte keys 10 to 122 and are matched
    /// directly. Fields 16 to 22 need two-byte keys, because their key values start at 128, so they
    /// reach the default branch and are matched on the field number that WireCodec.ReadKey returns.
    /// </summary>
    internal class DeviceInfo
    {
      private string model;
      private string manufacturer;
      private string serialNumber;
      private string firmwareVersion;
      /// <summary>
      /// ProductId, VendorId, Channel, Revision, Capacity, Generation and Flags are uint fields
      /// written on every WriteTo, zeros included.
      /// </summary>
      private uint productId;
      private uint vendorId;
      private string name;
      private string description;
      private string address;
      private string region;
      private uint channel;
      private uint revision;
      private uint capacity;
      /// <summary>
      /// Field 14 with wire type 1 (14 × 8 + 1 = 113), carried as eight raw bytes through
      /// BinaryReader and BinaryWriter.
      /// </summary>
      private double scale;
      private string codename;
      /// <summary>
      /// Set to Primary at the start of every Merge call, before any key is read.
      /// </summary>
      private Recording.DeviceInfo.DeviceKind kind;
      /// <summary>
      /// Written on every WriteTo, so false also goes out under bytes 136, 1.
      /// </summary>
      private bool enabled;
      private uint generation;
      private string owner;
      private string signature;
      private string token;
      /// <summary>
      /// Field 22, the last one written, under bytes 176, 1.
      /// </summary>
      private uint flags;
      [global::System.Runtime.CompilerServices.SpecialName]
      public string Model()
      {
        return this.model;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Model(string value)
      {
        this.model = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public string Manufacturer()
      {
        return this.manufacturer;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Manufacturer(string value)
      {
        this.manufacturer = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public string SerialNumber()
      {
        return this.serialNumber;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void SerialNumber(string value)
      {
        this.serialNumber = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public string FirmwareVersion()
      {
        return this.firmwareVersion;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void FirmwareVersion(string value)
      {
        this.firmwareVersion = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public uint ProductId()
      {
        return this.productId;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void ProductId(uint value)
      {
        this.productId = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public uint VendorId()
      {
        return this.vendorId;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void VendorId(uint value)
      {
        this.vendorId = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public string Name()
      {
        return this.name;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Name(string value)
      {
        this.name = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public string Description()
      {
        return this.description;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Description(string value)
      {
        this.description = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public string Address()
      {
        return this.address;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Address(string value)
      {
        this.address = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public string Region()
      {
        return this.region;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Region(string value)
      {
        this.region = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public uint Channel()
      {
        return this.channel;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Channel(uint value)
      {
        this.channel = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public uint Revision()
      {
        return this.revision;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Revision(uint value)
      {
        this.revision = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public uint Capacity()
      {
        return this.capacity;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Capacity(uint value)
      {
        this.capacity = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public double Scale()
      {
        return this.scale;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Scale(double value)
      {
        this.scale = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public string Codename()
      {
        return this.codename;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Codename(string value)
      {
        this.codename = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public Recording.DeviceInfo.DeviceKind Kind()
      {
        return this.kind;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Kind(Recording.DeviceInfo.DeviceKind value)
      {
        this.kind = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public bool Enabled()
      {
        return this.enabled;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Enabled(bool value)
      {
        this.enabled = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public uint Generation()
      {
        return this.generation;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Generation(uint value)
      {
        this.generation = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public string Owner()
      {
        return this.owner;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Owner(string value)
      {
        this.owner = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public string Signature()
      {
        return this.signature;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Signature(string value)
      {
        this.signature = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public string Token()
      {
        return this.token;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Token(string value)
      {
        this.token = value;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public uint Flags()
      {
        return this.flags;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      public void Flags(uint value)
      {
        this.flags = value;
      }

      public static Recording.DeviceInfo Parse(Stream stream)
      {
        Recording.DeviceInfo instance = new Recording.DeviceInfo();
        Recording.DeviceInfo.MergeFrom(stream, instance);
        return instance;
      }

      /// <summary>
      /// Recording calls this for key 34 or 42 when that slot is still null.
      /// </summary>
      public static Recording.DeviceInfo ParseDelimited(Stream stream)
      {
        Recording.DeviceInfo instance = new Recording.DeviceInfo();
        Recording.DeviceInfo.MergeDelimitedFrom(stream, instance);
        return instance;
      }

      public static Recording.DeviceInfo ParseWithLength(Stream stream, int length)
      {
        Recording.DeviceInfo instance = new Recording.DeviceInfo();
        Recording.DeviceInfo.MergeWithLength(stream, length, instance);
        return instance;
      }

      public static Recording.DeviceInfo Parse(byte[] buffer)
      {
        Recording.DeviceInfo instance = new Recording.DeviceInfo();
        using (MemoryStream ms = new MemoryStream(buffer))
          Recording.DeviceInfo.MergeFrom(ms, instance);
        return instance;
      }

      public static Recording.DeviceInfo MergeFrom(byte[] buffer, Recording.DeviceInfo instance)
      {
        using (MemoryStream ms = new MemoryStream(buffer))
          Recording.DeviceInfo.MergeFrom(ms, instance);
        return instance;
      }

      /// <summary>
      /// Reads to the end of the stream. Field numbers 1 to 15 are matched on the raw key byte, and
      /// fields 16 to 22 are matched in the nested switch.
      /// </summary>
      public static Recording.DeviceInfo MergeFrom(Stream stream, Recording.DeviceInfo instance)
      {
        BinaryReader reader = new BinaryReader(stream);
        // Because Kind is set before reading, a parsed DeviceInfo holds Primary when the input has
        // no field 16. When merging into an existing instance, this also replaces whatever Kind it
        // held, unless the input carries field 16.
        instance.Kind(Recording.DeviceInfo.DeviceKind.Primary);
        while (true)
        {
          int keyByte = stream.ReadByte();
          if (keyByte == -1)
            break;
          switch (keyByte)
          {
            case 10:
              instance.Model(WireCodec.ReadString(stream));
              continue;
            case 18:
              instance.Manufacturer(WireCodec.ReadString(stream));
              continue;
            case 26:
              instance.SerialNumber(WireCodec.ReadString(stream));
              continue;
            case 34:
              instance.FirmwareVersion(WireCodec.ReadString(stream));
              continue;
            case 40:
              instance.ProductId(WireCodec.ReadUInt32(stream));
              continue;
            case 48:
              instance.VendorId(WireCodec.ReadUInt32(stream));
              continue;
            case 58:
              instance.Name(WireCodec.ReadString(stream));
              continue;
            case 66:
              instance.Description(WireCodec.ReadString(stream));
              continue;
            case 74:
              instance.Address(WireCodec.ReadString(stream));
              continue;
            case 82:
              instance.Region(WireCodec.ReadString(stream));
              continue;
            case 88:
              instance.Channel(WireCodec.ReadUInt32(stream));
              continue;
            case 96:
              instance.Revision(WireCodec.ReadUInt32(stream));
              continue;
            case 104:
              instance.Capacity(WireCodec.ReadUInt32(stream));
              continue;
            case 113:
              // Key 113 is field 14 with wire type 1: eight little-endian bytes, matching
              // writer.Write(double) in WriteTo.
              instance.Scale(reader.ReadDouble());
              continue;
            case 122:
              instance.Codename(WireCodec.ReadString(stream));
              continue;
            default:
              // Any key byte of 128 or more falls through to here, because the cases above only
              // match single-byte keys. The byte is passed to WireCodec.ReadKey together with the
              // stream, and the result is then switched on. The values 16U to 22U below pair with
              // the two-byte keys that WriteTo writes at the end: 128,1 / 136,1 / 144,1 / 154,1 /
              // 162,1 / 170,1 / 176,1.
              WireField field = WireCodec.ReadKey((byte) keyByte, stream);
              switch (field.FieldNumber())
              {
                case 0U:
                  throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                case 16U:
                  // Example: bytes 128, 1 give field 16 with wire type 0. The value after them is
                  // cast through int into DeviceKind with no range check, so 9 would be stored
                  // even though only 1 to 4 are named.
                  if ((int) field.Type() == 0)
                    instance.Kind((Recording.DeviceInfo.DeviceKind) (int) WireCodec.ReadUInt64(stream));
                  continue;
                case 17U:
                  if ((int) field.Type() == 0)
                    instance.Enabled(WireCodec.ReadBool(stream));
                  continue;
                case 18U:
                  if ((int) field.Type() == 0)
                    instance.Generation(WireCodec.ReadUInt32(stream));
                  continue;
                case 19U:
                  if (field.Type() == WireType.LengthDelimited)
                    instance.Owner(WireCodec.ReadString(stream));
                  continue;
                case 20U:
                  if (field.Type() == WireType.LengthDelimited)
                    instance.Signature(WireCodec.ReadString(stream));
                  continue;
                case 21U:
                  if (field.Type() == WireType.LengthDelimited)
                    instance.Token(WireCodec.ReadString(stream));
                  continue;
                case 22U:
                  if ((int) field.Type() == 0)
                    instance.Flags(WireCodec.ReadUInt32(stream));
                  continue;
                default:
                  // Any other key is passed to WireCodec.SkipField and the loop continues with the next
                  // byte.
                  WireCodec.SkipField(stream, field);
                  continue;
              }
          }
        }
        return instance;
      }

      /// <summary>
      /// Used by Recording for both Device (key 34) and Source (key 42). The length prefix bounds
      /// the read, so Device's bytes cannot spill into Source.
      /// </summary>
      public static Recording.DeviceInfo MergeDelimitedFrom(Stream stream, Recording.DeviceInfo instance)
      {
        BinaryReader reader = new BinaryReader(stream);
        // Kind is reset before the prefix is read, so a zero-length body still leaves Kind at
        // Primary.
        instance.Kind(Recording.DeviceInfo.DeviceKind.Primary);
        // Example: a prefix of 30 read when the position reaches 400 sets the limit to 430.
        long length = WireCodec.ReadUInt32(stream);
        long limit = stream.Position + length;
        while (true)
        {
          if (stream.Position >= limit)
          {
            if (stream.Position == limit)
              break;
            // A two-byte key or an eight-byte Scale that crosses the declared end ends up here.
            throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
          }
          int keyByte = stream.ReadByte();
          if (keyByte == -1)
            throw new EndOfStreamException();
          switch (keyByte)
          {
            case 10:
              instance.Model(WireCodec.ReadString(stream));
              continue;
            case 18:
              instance.Manufacturer(WireCodec.ReadString(stream));
              continue;
            case 26:
              instance.SerialNumber(WireCodec.ReadString(stream));
              continue;
            case 34:
              instance.FirmwareVersion(WireCodec.ReadString(stream));
              continue;
            case 40:
              instance.ProductId(WireCodec.ReadUInt32(stream));
              continue;
            case 48:
              instance.VendorId(WireCodec.ReadUInt32(stream));
              continue;
            case 58:
              instance.Name(WireCodec.ReadString(stream));
              continue;
            case 66:
              instance.Description(WireCodec.ReadString(stream));
              continue;
            case 74:
              instance.Address(WireCodec.ReadString(stream));
              continue;
            case 82:
              instance.Region(WireCodec.ReadString(stream));
              continue;
            case 88:
              instance.Channel(WireCodec.ReadUInt32(stream));
              continue;
            case 96:
              instance.Revision(WireCodec.ReadUInt32(stream));
              continue;
            case 104:
              instance.Capacity(WireCodec.ReadUInt32(stream));
              continue;
            case 113:
              instance.Scale(reader.ReadDouble());
              continue;
            case 122:
              instance.Codename(WireCodec.ReadString(stream));
              continue;
            default:
              // The first key byte has already been consumed by ReadByte. ReadKey is given that
              // byte and the stream, so that it can take any further key bytes from the stream.
              WireField field = WireCodec.ReadKey((byte) keyByte, stream);
              switch (field.FieldNumber())
              {
                case 0U:
                  throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                case 16U:
                  if ((int) field.Type() == 0)
                    instance.Kind((Recording.DeviceInfo.DeviceKind) (int) WireCodec.ReadUInt64(stream));
                  continue;
                case 17U:
                  if ((int) field.Type() == 0)
                    instance.Enabled(WireCodec.ReadBool(stream));
                  continue;
                case 18U:
                  if ((int) field.Type() == 0)
                    instance.Generation(WireCodec.ReadUInt32(stream));
                  continue;
                case 19U:
                  if (field.Type() == WireType.LengthDelimited)
                    instance.Owner(WireCodec.ReadString(stream));
                  continue;
                case 20U:
                  if (field.Type() == WireType.LengthDelimited)
                    instance.Signature(WireCodec.ReadString(stream));
                  continue;
                case 21U:
                  if (field.Type() == WireType.LengthDelimited)
                    instance.Token(WireCodec.ReadString(stream));
                  continue;
                case 22U:
                  if ((int) field.Type() == 0)
                    instance.Flags(WireCodec.ReadUInt32(stream));
                  continue;
                default:
                  WireCodec.SkipField(stream, field);
                  continue;
              }
          }
        }
        return instance;
      }

      /// <summary>
      /// Same dispatch with an explicit length. Kind is still reset to Primary first.
      /// </summary>
      public static Recording.DeviceInfo MergeWithLength(Stream stream, int length, Recording.DeviceInfo instance)
      {
        BinaryReader reader = new BinaryReader(stream);
        // As in the other two Merge methods, this overrides a Kind already held by an instance
        // being merged into.
        instance.Kind(Recording.DeviceInfo.DeviceKind.Primary);
        long limit = stream.Position + (long) length;
        while (true)
        {
          if (stream.Position >= limit)
          {
            if (stream.Position == limit)
              break;
            throw new InvalidOperationException(Strings.ErrorMessages.StringAt16());
          }
          int keyByte = stream.ReadByte();
          if (keyByte == -1)
            throw new EndOfStreamException();
          switch (keyByte)
          {
            case 10:
              instance.Model(WireCodec.ReadString(stream));
              continue;
            case 18:
              instance.Manufacturer(WireCodec.ReadString(stream));
              continue;
            case 26:
              instance.SerialNumber(WireCodec.ReadString(stream));
              continue;
            case 34:
              instance.FirmwareVersion(WireCodec.ReadString(stream));
              continue;
            case 40:
              instance.ProductId(WireCodec.ReadUInt32(stream));
              continue;
            case 48:
              instance.VendorId(WireCodec.ReadUInt32(stream));
              continue;
            case 58:
              instance.Name(WireCodec.ReadString(stream));
              continue;
            case 66:
              instance.Description(WireCodec.ReadString(stream));
              continue;
            case 74:
              instance.Address(WireCodec.ReadString(stream));
              continue;
            case 82:
              instance.Region(WireCodec.ReadString(stream));
              continue;
            case 88:
              instance.Channel(WireCodec.ReadUInt32(stream));
              continue;
            case 96:
              instance.Revision(WireCodec.ReadUInt32(stream));
              continue;
            case 104:
              instance.Capacity(WireCodec.ReadUInt32(stream));
              continue;
            case 113:
              instance.Scale(reader.ReadDouble());
              continue;
            case 122:
              instance.Codename(WireCodec.ReadString(stream));
              continue;
            default:
              WireField field = WireCodec.ReadKey((byte) keyByte, stream);
              switch (field.FieldNumber())
              {
                case 0U:
                  throw new InvalidDataException(Strings.ErrorMessages.StringAt15());
                case 16U:
                  if ((int) field.Type() == 0)
                    instance.Kind((Recording.DeviceInfo.DeviceKind) (int) WireCodec.ReadUInt64(stream));
                  continue;
                case 17U:
                  if ((int) field.Type() == 0)
                    instance.Enabled(WireCodec.ReadBool(stream));
                  continue;
                case 18U:
                  if ((int) field.Type() == 0)
                    instance.Generation(WireCodec.ReadUInt32(stream));
                  continue;
                case 19U:
                  if (field.Type() == WireType.LengthDelimited)
                    instance.Owner(WireCodec.ReadString(stream));
                  continue;
                case 20U:
                  if (field.Type() == WireType.LengthDelimited)
                    instance.Signature(WireCodec.ReadString(stream));
                  continue;
                case 21U:
                  if (field.Type() == WireType.LengthDelimited)
                    instance.Token(WireCodec.ReadString(stream));
                  continue;
                case 22U:
                  if ((int) field.Type() == 0)
                    instance.Flags(WireCodec.ReadUInt32(stream));
                  continue;
                // Example: key byte 8 decodes to field 1 with wire type 0, which is not Model's
                // key 10, so it misses the outer cases and its value is skipped here.
                default:
                  WireCodec.SkipField(stream, field);
                  continue;
              }
          }
        }
        return instance;
      }

      /// <summary>
      /// Writes fields 1 to 22 in number order. Strings go out only when non-null, while ProductId,
      /// VendorId, Channel, Revision, Capacity, Scale, Kind, Enabled, Generation and Flags are
      /// written every time, so even a fresh DeviceInfo produces those ten entries.
      /// </summary>
      public static void WriteTo(Stream stream, Recording.DeviceInfo instance)
      {
        // Used only for Scale, and left undisposed so that the caller's stream stays open.
        BinaryWriter writer = new BinaryWriter(stream);
        if (instance.Model() != null)
        {
          stream.WriteByte(10);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Model()));
        }
        if (instance.Manufacturer() != null)
        {
          stream.WriteByte(18);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Manufacturer()));
        }
        if (instance.SerialNumber() != null)
        {
          stream.WriteByte(26);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.SerialNumber()));
        }
        if (instance.FirmwareVersion() != null)
        {
          stream.WriteByte(34);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.FirmwareVersion()));
        }
        // Key 40 is field 5 with wire type 0, written even when ProductId is 0.
        stream.WriteByte(40);
        WireCodec.WriteUInt32(stream, instance.ProductId());
        stream.WriteByte(48);
        WireCodec.WriteUInt32(stream, instance.VendorId());
        if (instance.Name() != null)
        {
          stream.WriteByte(58);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Name()));
        }
        if (instance.Description() != null)
        {
          stream.WriteByte(66);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Description()));
        }
        if (instance.Address() != null)
        {
          stream.WriteByte(74);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Address()));
        }
        if (instance.Region() != null)
        {
          stream.WriteByte(82);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Region()));
        }
        stream.WriteByte(88);
        WireCodec.WriteUInt32(stream, instance.Channel());
        stream.WriteByte(96);
        WireCodec.WriteUInt32(stream, instance.Revision());
        stream.WriteByte(104);
        WireCodec.WriteUInt32(stream, instance.Capacity());
        // Field 14 with wire type 1, so eight fixed bytes follow instead of a WireCodec value.
        stream.WriteByte(113);
        // BinaryWriter.Write(double) writes eight little-endian bytes, which the readers take back
        // with ReadDouble.
        writer.Write(instance.Scale());
        if (instance.Codename() != null)
        {
          stream.WriteByte(122);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Codename()));
        }
        // A two-byte key for field 16 with wire type 0. The byte 128 has its high bit set to say
        // another byte follows, and 0 + 1 × 128 = 128 = 16 × 8 + 0.
        stream.Write(new byte[2]{ 128, 1 }, 0, 2);
        // A DeviceInfo that was built in code and never merged has Kind 0, which is written as 0
        // even though DeviceKind names only 1 to 4.
        WireCodec.WriteUInt64(stream, (ulong) instance.Kind());
        stream.Write(new byte[2]{ 136, 1 }, 0, 2);
        // A bool entry, read back with WireCodec.ReadBool under case 17U.
        WireCodec.WriteBool(stream, instance.Enabled());
        stream.Write(new byte[2]{ 144, 1 }, 0, 2);
        WireCodec.WriteUInt32(stream, instance.Generation());
        if (instance.Owner() != null)
        {
          // Bytes 154, 1 are field 19 with wire type 2, and they are written only when Owner is
          // non-null.
          stream.Write(new byte[2]{ 154, 1 }, 0, 2);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Owner()));
        }
        if (instance.Signature() != null)
        {
          stream.Write(new byte[2]{ 162, 1 }, 0, 2);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Signature()));
        }
        if (instance.Token() != null)
        {
          stream.Write(new byte[2]{ 170, 1 }, 0, 2);
          WireCodec.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Token()));
        }
        // Bytes 176, 1 decode as 48 + 128 = 176 = 22 × 8 + 0, which is field 22 with wire type 0.
        // Flags is the last field written.
        stream.Write(new byte[2]{ 176, 1 }, 0, 2);
        WireCodec.WriteUInt32(stream, instance.Flags());
      }

      /// <summary>
      /// Serializes the whole DeviceInfo into memory. Nothing in DeviceInfo.WriteTo is required, so
      /// this does not throw for null fields.
      /// </summary>
      public static byte[] ToByteArray(Recording.DeviceInfo instance)
      {
        using (MemoryStream ms = new MemoryStream())
        {
          Recording.DeviceInfo.WriteTo(ms, instance);
          return ms.ToArray();
        }
      }

      /// <summary>
      /// Writes the body length and then the body, the layout that ParseDelimited and
      /// MergeDelimitedFrom expect.
      /// </summary>
      public static void WriteDelimitedTo(Stream stream, Recording.DeviceInfo instance)
      {
        byte[] data = Recording.DeviceInfo.ToByteArray(instance);
        WireCodec.WriteUInt32(stream, (uint) data.Length);
        stream.Write(data, 0, data.Length);
      }

      /// <summary>
      /// Members run from 1 to 4. The Merge methods start every instance they fill at Primary, 1.
      /// </summary>
      public enum DeviceKind
      {
        /// <summary>
        /// The value the Merge methods assign before reading, and the Kind kept when the input has
        /// no field 16.
        /// </summary>
        Primary = 1,
        PrimaryAlt = 2,
        Secondary = 3,
        SecondaryAlt = 4,
      }
    }
  }
}

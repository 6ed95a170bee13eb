/*
 * Holds a fixed-size byte array into which typed values are appended and from which they are read
 * back in the same order. Writes always append at the end of the valid range. Reads move a
 * separate cursor from its start. WriteObject and ReadObject add a one-byte type tag in front of
 * each value, so either side can handle mixed values without knowing their types ahead of time.
 * Numbers use BitConverter, so they are in the machine's byte order.
 */
using System;
using System.Text;

namespace rpg.game
{
    public class ByteStreamBuffer
    {
        /// <summary>
        /// Each tag is written as its byte value, so reordering or inserting members changes how
        /// existing data is read.
        /// </summary>
        enum ObjectType : byte
        {
            Null,
            Bool,
            Byte,
            Int,
            Float,
            String,
            Bytes,
            Ints,
            Position,
            Rotation,
            Transformation,
            Enum,
        }

        /// <summary>
        /// The buffer is used directly, never grown or copied. Once it is full, further writes
        /// throw.
        /// </summary>
        byte[] m_data;
        /// <summary>
        /// Bytes from m_start up to m_end are the valid data. m_position is the read cursor, which
        /// runs from m_start up to m_end.
        /// </summary>
        int m_start;
        int m_end;
        int m_position;

        public ByteStreamBuffer(int capacity)
        {
            // Start, end and cursor all stay 0, so the buffer begins empty with room for capacity
            // bytes.
            m_data = new byte[capacity];
        }

        public ByteStreamBuffer(byte[] data) : this(data, 0, data.Length)
        {
        }

        public ByteStreamBuffer(byte[] data, int offset, int count)
        {
            // Wraps the caller's array without copying it, so later changes to that array are seen
            // here. The given range counts as already written.
            m_data = data;
            m_start = offset;
            m_position = offset;
            m_end = offset + count;
        }

        public bool empty
        {
            get
            {
                return m_end == m_start;
            }
        }

        public bool end
        {
            get
            {
                return m_position >= m_end;
            }
        }

        public void Reset()
        {
            // Empties the buffer and rewinds the cursor. The underlying bytes are not cleared,
            // only made unreachable.
            m_position = m_start;
            m_end = m_start;
        }

        public byte[] CloneData()
        {
            // Copies only the valid range, so an empty buffer yields a zero-length array.
            var result = new byte[m_end - m_start];
            Buffer.BlockCopy(m_data, m_start, result, 0, result.Length);
            return result;
        }

        void Write(byte[] bytes, int count)
        {
            // Appends at m_end. It throws rather than grow when the array's length would be
            // passed, and in that case nothing is written.
            if (m_end + count > m_data.Length)
            {
                throw new InvalidOperationException("ByteStreamBuffer: buffer is full");
            }
            Buffer.BlockCopy(bytes, 0, m_data, m_end, count);
            m_end += count;
        }

        int Take(int count)
        {
            // Returns the offset of the next count bytes and moves the cursor past them. It throws
            // if fewer than count bytes remain, leaving the cursor where it was.
            if (m_position + count > m_end)
            {
                throw new InvalidOperationException("ByteStreamBuffer: read past the end");
            }
            var pos = m_position;
            m_position += count;
            return pos;
        }

        public void WriteByte(byte value)
        {
            Write(new[] { value }, 1);
        }

        public byte ReadByte()
        {
            return m_data[Take(1)];
        }

        public void WriteBool(bool value)
        {
            WriteByte(value ? (byte)1 : (byte)0);
        }

        public bool ReadBool()
        {
            return ReadByte() != 0;
        }

        public void WriteInt(int value)
        {
            // Writes 4 bytes in the machine's byte order. ReadInt must decode them on a machine
            // with the same order.
            Write(BitConverter.GetBytes(value), 4);
        }

        public int ReadInt()
        {
            return BitConverter.ToInt32(m_data, Take(4));
        }

        public void WriteFloat(float value)
        {
            Write(BitConverter.GetBytes(value), 4);
        }

        public float ReadFloat()
        {
            return BitConverter.ToSingle(m_data, Take(4));
        }

        public void WriteString(string value)
        {
            // A length of -1 marks null, which lets ReadString tell null apart from an empty
            // string, which has length 0.
            if (value == null)
            {
                WriteInt(-1);
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(value);
            // The prefix is the UTF-8 byte count, not the character count. For example, "hé" takes
            // 3 bytes, so the string occupies 4 + 3 = 7 bytes.
            WriteInt(bytes.Length);
            Write(bytes, bytes.Length);
        }

        public string ReadString()
        {
            var length = ReadInt();
            // Any negative length is read as null. Otherwise Take checks that all the string's
            // bytes are present before they are decoded.
            return length < 0 ? null : Encoding.UTF8.GetString(m_data, Take(length), length);
        }

        public void WritePosition(Position value)
        {
            WriteFloat(value.x);
            WriteFloat(value.y);
            WriteFloat(value.z);
        }

        public Position ReadPosition()
        {
            // C# evaluates the arguments from left to right, so x, y and z are read in the order
            // WritePosition wrote them, 12 bytes in all.
            return new Position(ReadFloat(), ReadFloat(), ReadFloat());
        }

        public void WriteRotation(Rotation value)
        {
            WriteFloat(value.x);
            WriteFloat(value.y);
            WriteFloat(value.z);
            WriteFloat(value.w);
        }

        public Rotation ReadRotation()
        {
            // The four floats are read in the order x, y, z, w that WriteRotation used.
            return new Rotation(ReadFloat(), ReadFloat(), ReadFloat(), ReadFloat());
        }

        public void WriteTransformation(Transformation value)
        {
            // 12 bytes of position followed by 16 of rotation, 28 in all, which ReadTransformation
            // reads in the same order.
            WritePosition(value.position);
            WriteRotation(value.rotation);
        }

        public Transformation ReadTransformation()
        {
            return new Transformation(ReadPosition(), ReadRotation());
        }

        public void WriteObject(object value)
        {
            if (value == null)
            {
                WriteByte((byte)ObjectType.Null);
            }
            else if (value is Enum)
            {
                WriteByte((byte)ObjectType.Enum);
                WriteString(value.GetType().FullName);
                WriteInt(Convert.ToInt32(value));
            }
            else if (value is bool)
            {
                WriteByte((byte)ObjectType.Bool);
                WriteBool((bool)value);
            }
            else if (value is byte)
            {
                WriteByte((byte)ObjectType.Byte);
                WriteByte((byte)value);
            }
            else if (value is int)
            {
                WriteByte((byte)ObjectType.Int);
                WriteInt((int)value);
            }
            else if (value is float)
            {
                WriteByte((byte)ObjectType.Float);
                WriteFloat((float)value);
            }
            else if (value is string)
            {
                WriteByte((byte)ObjectType.String);
                WriteString((string)value);
            }
            else if (value is byte[])
            {
                // Stored as tag, a 4-byte length and the raw bytes. Unlike a string, a byte array
                // has no null marker, because null is caught above as the Null tag.
                var bytes = (byte[])value;
                WriteByte((byte)ObjectType.Bytes);
                WriteInt(bytes.Length);
                Write(bytes, bytes.Length);
            }
            else if (value is int[])
            {
                // Stored as tag, a 4-byte count and then 4 bytes for each element. An empty array
                // takes 5 bytes.
                var ints = (int[])value;
                WriteByte((byte)ObjectType.Ints);
                WriteInt(ints.Length);
                foreach (var i in ints)
                {
                    WriteInt(i);
                }
            }
            else if (value is Position)
            {
                WriteByte((byte)ObjectType.Position);
                WritePosition((Position)value);
            }
            else if (value is Rotation)
            {
                WriteByte((byte)ObjectType.Rotation);
                WriteRotation((Rotation)value);
            }
            else if (value is Transformation)
            {
                WriteByte((byte)ObjectType.Transformation);
                WriteTransformation((Transformation)value);
            }
            else
            {
                // Any other type throws. By then no tag has been written, so the buffer holds
                // exactly what it held before the call.
                throw new ArgumentException("ByteStreamBuffer.WriteObject: unsupported type " + value.GetType().FullName);
            }
        }

        public object ReadObject()
        {
            // Each case reads the same fields, in the same order, that WriteObject wrote for that
            // tag.
            var type = (ObjectType)ReadByte();
            switch (type)
            {
                case ObjectType.Null: return null;
                case ObjectType.Bool: return ReadBool();
                case ObjectType.Byte: return ReadByte();
                case ObjectType.Int: return ReadInt();
                case ObjectType.Float: return ReadFloat();
                case ObjectType.String: return ReadString();
                case ObjectType.Bytes:
                    {
                        var length = ReadInt();
                        // A negative stored length makes the array allocation throw before Take is
                        // reached.
                        var bytes = new byte[length];
                        Buffer.BlockCopy(m_data, Take(length), bytes, 0, length);
                        return bytes;
                    }
                case ObjectType.Ints:
                    {
                        var ints = new int[ReadInt()];
                        for (int i = 0; i < ints.Length; ++i)
                        {
                            ints[i] = ReadInt();
                        }
                        return ints;
                    }
                case ObjectType.Position: return ReadPosition();
                case ObjectType.Rotation: return ReadRotation();
                case ObjectType.Transformation: return ReadTransformation();
                case ObjectType.Enum:
                    {
                        // The type is looked up only in the assembly that declares
                        // ByteStreamBuffer. The name is read before the value, matching the write
                        // order.
                        var enumType = typeof(ByteStreamBuffer).Assembly.GetType(ReadString());
                        return Enum.ToObject(enumType, ReadInt());
                    }
                default:
                    // By this point the tag byte has already been consumed.
                    throw new InvalidOperationException("ByteStreamBuffer.ReadObject: unknown type " + type);
            }
        }
    }
}

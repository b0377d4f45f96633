/*
 * Holds the narrow value kinds of the Dispatcher's evaluation stack (byte, sbyte, ushort, char and
 * native unsigned int), along with wrappers that forward to another value or reach into a field
 * through reflection. Each narrow kind stores its own field, answers the To* conversions with C#
 * casts, and widens to an Int32Value through AsNumber. The static Create* helpers narrow any
 * source value and return an Int32Value tagged with OverflowFlag when the value did not fit.
 * ReferenceValue and the field wrappers hold no data of their own, so reads and writes through
 * them land on the wrapped value or object. ArgumentBuilder keeps objects pinned for native calls
 * until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class Dispatcher
{
    private sealed partial class EnumValue : ValueBase
    {
        /// <summary>
        /// Defers to the inner value, so the enum's 16-bit view is whatever that value yields.
        /// </summary>
        public override short ToInt16()
        {
            return inner.ToInt16();
        }
    }

    /// <summary>
    /// Stands in for another stack value: every member shown forwards to inner, so writes through
    /// SetValue or SetField change the shared target rather than a copy.
    /// </summary>
    private sealed class ReferenceValue : ValueBase
    {
        private StackValue inner;

        public override bool AsBool()
        {
            return inner.AsBool();
        }

        public override void SetField(FieldInfo field, object value)
        {
            inner.SetField(field, value);
        }

        public override int ToInt32()
        {
            return inner.ToInt32();
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }

        public override bool IsNull()
        {
            return inner.IsNull();
        }

        public override ushort ToUInt16()
        {
            return inner.ToUInt16();
        }

        public override object GetField(FieldInfo field)
        {
            return inner.GetField(field);
        }

        public override float ToSingle()
        {
            return inner.ToSingle();
        }

        public override sbyte ToSByte()
        {
            return inner.ToSByte();
        }

        public override Type GetUnderlyingType()
        {
            return inner.GetUnderlyingType();
        }

        public override double ToDouble()
        {
            return inner.ToDouble();
        }

        public override byte ToByte()
        {
            return inner.ToByte();
        }

        public override void SetValue(object value)
        {
            inner.SetValue(value);
        }

        public override uint ToUInt32()
        {
            return inner.ToUInt32();
        }

        public override object GetValue()
        {
            return inner.GetValue();
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override short ToInt16()
        {
            return inner.ToInt16();
        }

        /// <summary>
        /// Cloning is refused with InvalidOperationException instead of copying or sharing inner,
        /// so code that duplicates stack entries has to avoid calling Clone on this kind.
        /// </summary>
        public override StackValue Clone()
        {
            throw new InvalidOperationException();
        }
    }

    private sealed partial class NativeIntValue : ValueBase
    {
        /// <summary>
        /// Integer form of nativePointer, rebuilt by SetValue; every narrowing conversion below
        /// reads from it rather than from the pointer.
        /// </summary>
        private StackValue numeric;
        private UIntPtr nativePointer;

        public override byte ToByte()
        {
            return numeric.ToByte();
        }

        public override ushort ToUInt16()
        {
            return numeric.ToUInt16();
        }

        /// <summary>
        /// The copy is built from nativePointer alone, not from numeric.
        /// </summary>
        public override StackValue Clone()
        {
            return new NativeIntValue(nativePointer);
        }

        public override float ToSingle()
        {
            return numeric.ToSingle();
        }

        public override short ToInt16()
        {
            return numeric.ToInt16();
        }

        /// <summary>
        /// Picks the integer width from the process's pointer size: a 4-byte IntPtr gives an
        /// Int32Value, otherwise an Int64Value. On a 32-bit process the uint is reinterpreted as
        /// int in an unchecked context, so a pointer of 4294967295 is stored as -1.
        /// </summary>
        private static StackValue CreateNativeValue(UIntPtr pointer)
        {
            if (IntPtr.Size == 4)
            {
                return new Int32Value((int)pointer.ToUInt32());
            }
            return new Int64Value((long)pointer.ToUInt64());
        }

        public override double ToDouble()
        {
            return numeric.ToDouble();
        }

        public override UIntPtr ToUIntPtr()
        {
            return nativePointer;
        }

        public override IntPtr AsNativeInt()
        {
            return numeric.AsNativeInt();
        }

        public override Type GetUnderlyingType()
        {
            return typeof(UIntPtr);
        }

        /// <summary>
        /// Tests the pointer itself rather than numeric, so any non-zero address is true.
        /// </summary>
        public override bool AsBool()
        {
            return nativePointer != UIntPtr.Zero;
        }

        public override sbyte ToSByte()
        {
            return numeric.ToSByte();
        }

        public override uint ToUInt32()
        {
            return numeric.ToUInt32();
        }

        public override ulong AsUInt64()
        {
            return numeric.AsUInt64();
        }

        public override int ToInt32()
        {
            return numeric.ToInt32();
        }

        public override long AsInt64()
        {
            return numeric.AsInt64();
        }

        public override object GetValue()
        {
            return nativePointer;
        }

        /// <summary>
        /// Chooses the conversion by pointer size: 64-bit processes go through
        /// UInt64Value.Normalize, and 32-bit ones go through UInt32Value.ConvertToInt32.
        /// </summary>
        public static StackValue ResolveValue(StackValue value)
        {
            if (IntPtr.Size != 4)
            {
                return UInt64Value.Normalize(value);
            }
            return UInt32Value.ConvertToInt32(value);
        }

        /// <summary>
        /// The object must be a boxed UIntPtr. Anything else, including null, makes the cast throw
        /// before numeric is touched. numeric is recomputed right after, so the two fields stay in
        /// step.
        /// </summary>
        public override void SetValue(object value)
        {
            nativePointer = (UIntPtr)value;
            numeric = CreateNativeValue(nativePointer);
        }
    }

    private sealed partial class UInt16Value : StackValue
    {
        private ushort value;

        /// <summary>
        /// Widens by zero extension, so 65535 becomes the Int32Value 65535 rather than -1.
        /// </summary>
        public override ValueBase AsNumber()
        {
            return new Int32Value(ToInt32());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)value;
        }

        public override object GetValue()
        {
            return value;
        }

        /// <summary>
        /// UnsignedFlag in the source flags sets the range limit. Unsigned sources are flagged past
        /// 65535, signed ones past 32767. OverflowFlag marks overflow, but the value is still
        /// truncated rather than rejected. For example, unsigned 70000 gets OverflowFlag and
        /// becomes 4464.
        /// </summary>
        public static StackValue CreateUInt16Value(StackValue source)
        {
            ulong raw = source.AsUInt64();
            int flags = 0;
            // Only the UnsignedFlag bit of the source decides which limit applies.
            bool isUnsigned = (source.GetFlags() & Int32Value.UnsignedFlag) > 0;
            if (isUnsigned)
            {
                if (raw > ushort.MaxValue)
                {
                    flags |= Int32Value.OverflowFlag;
                }
            }
            else if (raw > (ulong)short.MaxValue)
            {
                flags |= Int32Value.OverflowFlag;
            }
            // The result is an Int32Value holding the truncated ushort, not a UInt16Value; the
            // limit checks above affect only the flag.
            StackValue result = new Int32Value((ushort)raw);
            // flags is 0 when the value fit, so in-range results carry no OverflowFlag.
            result.SetFlags(flags);
            return result;
        }

        public override byte ToByte()
        {
            return (byte)value;
        }

        public override Type GetUnderlyingType()
        {
            return typeof(ushort);
        }

        public override int ToInt32()
        {
            return value;
        }

        public override uint ToUInt32()
        {
            return value;
        }

        /// <summary>
        /// Reinterprets the bits: 65535 reads back as -1 and 32768 as -32768.
        /// </summary>
        public override short ToInt16()
        {
            return (short)value;
        }

        public override void SetValue(object newValue)
        {
            // Convert.ToUInt16 range-checks: a negative number or one above 65535 throws
            // OverflowException instead of wrapping, unlike the casts in this class.
            value = Convert.ToUInt16(newValue);
        }

        public override ushort ToUInt16()
        {
            return value;
        }

        public override StackValue Clone()
        {
            return new UInt16Value(value);
        }
    }

    /// <summary>
    /// Keeps each object passed to Pin fixed in memory until Dispose, so the addresses handed out
    /// stay valid for as long as the builder lives.
    /// </summary>
    private sealed class ArgumentBuilder : IDisposable
    {
        private List<GCHandle> handles;

        /// <summary>
        /// Frees every recorded handle and empties the list, so a second Dispose frees nothing
        /// again. Addresses returned by Pin must not be used after this.
        /// </summary>
        public void Dispose()
        {
            foreach (GCHandle handle in handles)
            {
                handle.Free();
            }
            handles.Clear();
        }

        /// <summary>
        /// Allocates a pinned GCHandle, records it for Dispose, and returns the address of the
        /// object's data. If the runtime cannot pin the object, for instance one holding
        /// references, GCHandle.Alloc throws ArgumentException and nothing is recorded.
        /// </summary>
        public IntPtr Pin(object value)
        {
            GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
            handles.Add(handle);
            return handle.AddrOfPinnedObject();
        }
    }

    /// <summary>
    /// Exposes one field of a stack value as a storage slot. Reads and writes go through target's
    /// GetField and SetField, so the slot keeps no copy of its own.
    /// </summary>
    private sealed class FieldStore : ElementBase
    {
        private StackValue target;
        private FieldInfo field;

        public override object GetValue()
        {
            return target.GetField(field);
        }

        public override void SetValue(object value)
        {
            target.SetField(field, value);
        }

        /// <summary>
        /// Reports the field's declared type, not the runtime type of the value currently in it.
        /// </summary>
        public override Type GetUnderlyingType()
        {
            return field.FieldType;
        }

        /// <summary>
        /// The clone points at the same target and field, so both refer to one field.
        /// </summary>
        public override StackValue Clone()
        {
            return new FieldStore(field, target);
        }

        public FieldStore(FieldInfo field, StackValue target)
        {
            this.field = field;
            this.target = target;
        }
    }

    private sealed class SByteValue : StackValue
    {
        private sbyte value;

        public override sbyte ToSByte()
        {
            return value;
        }

        public override object GetValue()
        {
            return value;
        }

        public override StackValue Clone()
        {
            return new SByteValue(value);
        }

        public override short ToInt16()
        {
            return value;
        }

        /// <summary>
        /// Sign-extends, so -1 stays -1.
        /// </summary>
        public override int ToInt32()
        {
            return value;
        }

        /// <summary>
        /// The source flags are not checked here, so any raw value above 127 sets OverflowFlag.
        /// For example, 200 is flagged and stored as -56.
        /// </summary>
        public static StackValue CreateSByteValue(StackValue source)
        {
            ulong raw = source.AsUInt64();
            int flags = 0;
            if (raw > (ulong)sbyte.MaxValue)
            {
                flags |= Int32Value.OverflowFlag;
            }
            // As in the other Create helpers, the result is an Int32Value holding the
            // sign-extended sbyte, not an SByteValue.
            StackValue result = new Int32Value((sbyte)raw);
            result.SetFlags(flags);
            return result;
        }

        public override byte ToByte()
        {
            return (byte)value;
        }

        public override ushort ToUInt16()
        {
            return (ushort)value;
        }

        public override void SetValue(object newValue)
        {
            // Convert.ToSByte throws OverflowException for numbers outside -128 to 127.
            value = Convert.ToSByte(newValue);
        }

        public override ValueBase AsNumber()
        {
            return new Int32Value(ToInt32());
        }

        /// <summary>
        /// Reinterprets after sign extension, so -1 becomes 4294967295; ToByte and ToUInt16
        /// likewise turn -1 into 255 and 65535.
        /// </summary>
        public override uint ToUInt32()
        {
            return (uint)value;
        }

        public SByteValue(sbyte value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Reaches, through reflection, a field of target that holds an EntryTableBase. Reads map to
    /// the table's Depth and writes map to its Visit.
    /// </summary>
    private sealed class FieldReferenceValue : ElementBase
    {
        private object target;
        private FieldInfo field;

        public override StackValue Clone()
        {
            return new FieldReferenceValue(field, target);
        }

        public override void SetValue(object value)
        {
            // The table is fetched again on every call, so a replaced field object is picked up.
            // value must be a boxed int exactly; a boxed long or short fails to unbox with
            // InvalidCastException. A null target works only for a static field.
            EntryTableBase table = (EntryTableBase)field.GetValue(target);
            table.Visit((int)value);
        }

        public override object GetValue()
        {
            // The table itself is never returned; readers get only what Depth yields.
            EntryTableBase table = (EntryTableBase)field.GetValue(target);
            return table.Depth();
        }

        public FieldReferenceValue(FieldInfo field, object target)
        {
            this.field = field;
            this.target = target;
        }
    }

    private sealed class CharValue : StackValue
    {
        private char value;

        public override object GetValue()
        {
            return value;
        }

        public override ValueBase AsNumber()
        {
            return new Int32Value(ToInt32());
        }

        public override int ToInt32()
        {
            return value;
        }

        public override short ToInt16()
        {
            return (short)value;
        }

        public override void SetValue(object newValue)
        {
            // Convert.ToChar throws OverflowException for numbers outside 0 to 65535. A
            // one-character string converts, and a longer one throws FormatException.
            value = Convert.ToChar(newValue);
        }

        public override byte ToByte()
        {
            return (byte)value;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)value;
        }

        public override ushort ToUInt16()
        {
            return value;
        }

        public override uint ToUInt32()
        {
            return value;
        }

        public override StackValue Clone()
        {
            return new CharValue(value);
        }

        public CharValue(char value)
        {
            this.value = value;
        }
    }

    private sealed partial class ByteValue : StackValue
    {
        private byte value;

        /// <summary>
        /// This follows the same rule as CreateUInt16Value, with limits of 255 for unsigned sources
        /// and 127 for signed ones. For example, unsigned 300 gets OverflowFlag and becomes 44.
        /// </summary>
        public static StackValue CreateByteValue(StackValue source)
        {
            ulong raw = source.AsUInt64();
            int flags = 0;
            // Signed sources get the stricter 127 limit, so a signed 200 is flagged even though it
            // fits in a byte.
            bool isUnsigned = (source.GetFlags() & Int32Value.UnsignedFlag) > 0;
            if (isUnsigned)
            {
                if (raw > byte.MaxValue)
                {
                    flags |= Int32Value.OverflowFlag;
                }
            }
            else if (raw > (ulong)sbyte.MaxValue)
            {
                flags |= Int32Value.OverflowFlag;
            }
            StackValue result = new Int32Value((byte)raw);
            result.SetFlags(flags);
            return result;
        }

        public override object GetValue()
        {
            return value;
        }

        public override StackValue Clone()
        {
            return new ByteValue(value);
        }

        public override ushort ToUInt16()
        {
            return value;
        }

        public override byte ToByte()
        {
            return value;
        }

        public override int ToInt32()
        {
            return value;
        }

        public override ValueBase AsNumber()
        {
            return new Int32Value(ToInt32());
        }

        public override sbyte ToSByte()
        {
            // Reinterprets the bits, so 200 reads as -56.
            return (sbyte)value;
        }

        public override short ToInt16()
        {
            return value;
        }

        public override void SetValue(object newValue)
        {
            // Convert.ToByte throws OverflowException for numbers outside 0 to 255.
            value = Convert.ToByte(newValue);
        }

        public override uint ToUInt32()
        {
            return value;
        }
    }

    private sealed partial class FieldCopier : ValueBase
    {
        private object source;

        /// <summary>
        /// Returns the stored object itself, which may be null.
        /// </summary>
        public override object GetValue()
        {
            return source;
        }

        /// <summary>
        /// Only null or a boxed value type is accepted. Any class instance, a string included,
        /// throws ArgumentException and leaves source unchanged.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value != null && !(value is ValueType))
            {
                throw new ArgumentException();
            }
            source = value;
        }
    }
}

/*
 * Defines the value kinds that Dispatcher's evaluation stack holds, and the EvaluationStack
 * itself. PointerValue is a native-width pointer: it picks Int32Value or Int64Value helpers by
 * IntPtr.Size and passes its numeric conversions to a matching integer value. TypedValue,
 * MethodBaseValue, ObjectValue and ValueWrapper wrap boxed pointers, methods, references and other
 * values. The abstract StackValue base supplies conversions through System.Convert on GetValue,
 * and ConvertTo builds the value kind that matches a target Type. EvaluationStack keeps its values
 * in a list whose end is the top, and passes each pushed value through AsNumber.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class Dispatcher
{
    private sealed partial class PointerValue : ValueBase
    {
        /// <summary>
        /// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so every static operator in
        /// this class uses it to choose between the Int32Value and Int64Value helpers.
        /// </summary>
        public static StackValue Add(StackValue left, StackValue right)
        {
            if (IntPtr.Size == 4)
            {
                return Int32Value.Add(left, right);
            }
            return Int64Value.Nor(left, right);
        }

        /// <summary>
        /// Truth is read from the raw address and not from innerValue, so any non-zero pointer
        /// counts as true.
        /// </summary>
        public override bool AsBool()
        {
            return this.address != IntPtr.Zero;
        }

        public static StackValue Modulo(StackValue left, StackValue right)
        {
            if (IntPtr.Size == 4)
            {
                return Int32Value.Modulo(left, right);
            }
            return Int64Value.Modulo(left, right);
        }

        public static StackValue BitwiseNor(StackValue left, StackValue right)
        {
            if (IntPtr.Size != 4)
            {
                return Int64Value.Nand(left, right);
            }
            return Int32Value.BitwiseNor(left, right);
        }

        public override object GetValue()
        {
            return this.address;
        }

        /// <summary>
        /// The numeric conversions below all pass to innerValue, the integer that FromPointer
        /// built, so they follow Int32Value or Int64Value rules and not the Convert calls in
        /// StackValue.
        /// </summary>
        public override UIntPtr ToUIntPtr()
        {
            return this.innerValue.ToUIntPtr();
        }

        public override long AsInt64()
        {
            return this.innerValue.AsInt64();
        }

        public static StackValue Compare(StackValue left, StackValue right)
        {
            if (IntPtr.Size != 4)
            {
                return Int64Value.Compare(left, right);
            }
            return Int32Value.Compare(left, right);
        }

        /// <summary>
        /// On a 32-bit process ToInt32 gives the exact address; on a 64-bit process the full 64
        /// bits are kept.
        /// </summary>
        private static StackValue FromPointer(IntPtr pointer)
        {
            if (IntPtr.Size == 4)
            {
                return new Int32Value(pointer.ToInt32());
            }
            return new Int64Value(pointer.ToInt64());
        }

        public override ushort ToUInt16()
        {
            return this.innerValue.ToUInt16();
        }

        public override float ToSingle()
        {
            return this.innerValue.ToSingle();
        }

        public override int ToInt32()
        {
            return this.innerValue.ToInt32();
        }

        public static StackValue Normalize(StackValue value)
        {
            if (IntPtr.Size == 4)
            {
                return Int32Value.Normalize(value);
            }
            return Int64Value.Copy(value);
        }

        public override byte ToByte()
        {
            return this.innerValue.ToByte();
        }

        public override ulong AsUInt64()
        {
            return this.innerValue.AsUInt64();
        }

        public override double ToDouble()
        {
            return this.innerValue.ToDouble();
        }

        /// <summary>
        /// The cast throws if value is not a boxed IntPtr. Both fields are set here so that
        /// conversions through innerValue stay in step with address.
        /// </summary>
        public override void SetValue(object value)
        {
            this.address = (IntPtr)value;
            this.innerValue = FromPointer(this.address);
        }

        public static StackValue Sum(StackValue left, StackValue right)
        {
            if (IntPtr.Size == 4)
            {
                return Int32Value.Sum(left, right);
            }
            return Int64Value.Add(left, right);
        }

        public static StackValue Divide(StackValue left, StackValue right)
        {
            if (IntPtr.Size == 4)
            {
                return Int32Value.Divide(left, right);
            }
            return Int64Value.Divide(left, right);
        }

        public static StackValue ShiftLeft(StackValue left, StackValue right)
        {
            if (IntPtr.Size == 4)
            {
                return Int32Value.ShiftLeft(left, right);
            }
            return Int64Value.ShiftLeft(left, right);
        }

        public override StackValue Clone()
        {
            // The copy is built from the address alone.
            return new PointerValue(this.address);
        }

        public static StackValue Multiply(StackValue left, StackValue right)
        {
            if (IntPtr.Size != 4)
            {
                return Int64Value.Multiply(left, right);
            }
            return Int32Value.Multiply(left, right);
        }
    }

    private sealed class EvaluationStack : EntryTableBase
    {
        /// <summary>
        /// Removes every entry at index position and above, which cuts the list down to position
        /// entries. With 7 items and position 3, entries 3 to 6 are removed and 3 remain.
        /// </summary>
        public void RemoveCurrent()
        {
            while (this.items.Count > this.position)
            {
                this.items.RemoveAt(this.position);
            }
        }

        /// <summary>
        /// A negative index is offset by Count - 1. With 5 items, index -1 becomes 3 and index -2
        /// becomes 2. Non-negative indexes count from the bottom.
        /// </summary>
        public StackValue Replace(int index, StackValue value)
        {
            if (index < 0)
            {
                index += this.items.Count - 1;
            }

            this.items[index] = value;
            return value;
        }

        /// <summary>
        /// The top is the last list element. On an empty stack the List indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public StackValue Pop()
        {
            int last = this.items.Count - 1;
            StackValue result = this.items[last];
            this.items.RemoveAt(last);
            return result;
        }

        /// <summary>
        /// Sets position to value and places that many null slots at the bottom, ahead of any
        /// existing items. Visit(2) on [a] gives [null, null, a].
        /// </summary>
        public override void Visit(int value)
        {
            this.position = value;
            for (int i = 0; i < this.position; i++)
            {
                this.items.Insert(0, null);
            }
        }

        /// <summary>
        /// The value is stored after AsNumber converts it, so a TypedValue goes on the stack as a
        /// PointerValue holding its address and not as itself.
        /// </summary>
        public void Push(StackValue value)
        {
            this.items.Add(value.AsNumber());
        }

        /// <summary>
        /// Reads the top without removing it, and throws on an empty stack in the same way as Pop.
        /// </summary>
        public StackValue Peek()
        {
            return this.items[this.items.Count - 1];
        }

        public StackValue ItemAt(int index)
        {
            if (index < 0)
            {
                index += this.items.Count - 1;
            }

            return this.items[index];
        }

        /// <summary>
        /// Counts the null slots that Visit added as well as the pushed values.
        /// </summary>
        public override int Depth()
        {
            return this.items.Count;
        }

        /// <summary>
        /// The index from which RemoveCurrent truncates, set by Visit.
        /// </summary>
        private int position;

        private List<StackValue> items;
    }

    private sealed partial class TypedValue : StackValue
    {
        public override object GetValue()
        {
            return this.boxedValue;
        }

        public override StackValue Clone()
        {
            return new TypedValue(this.boxedValue, this.valueType);
        }

        public override void SetValue(object value)
        {
            this.boxedValue = value;
        }

        /// <summary>
        /// Pointer.Unbox needs boxedValue to be a System.Reflection.Pointer box, as ConvertTo
        /// builds, and throws otherwise. A null box gives a zero address.
        /// </summary>
        public override unsafe ValueBase AsNumber()
        {
            IntPtr ptr = IntPtr.Zero;
            if (this.boxedValue != null)
            {
                ptr = new IntPtr(Pointer.Unbox(this.boxedValue));
            }
            return new PointerValue(ptr);
        }

        public override Type GetUnderlyingType()
        {
            return this.valueType;
        }

        private Type valueType;

        private object boxedValue;
    }

    private sealed class MethodBaseValue : ValueBase
    {
        public MethodBaseValue(MethodBase method)
        {
            this.method = method;
        }

        public override object GetValue()
        {
            return this.method;
        }

        /// <summary>
        /// Gives the native entry point from the method's runtime handle, so the method can be
        /// treated as a native integer.
        /// </summary>
        public override IntPtr AsNativeInt()
        {
            return this.method.MethodHandle.GetFunctionPointer();
        }

        public override StackValue Clone()
        {
            return new MethodBaseValue(this.method);
        }

        public override Type GetUnderlyingType()
        {
            return typeof(MethodBase);
        }

        public override void SetValue(object value)
        {
            this.method = (MethodBase)value;
        }

        private MethodBase method;
    }

    /// <summary>
    /// Forwards every member to the wrapped value, so reads and writes go straight to that value.
    /// </summary>
    private sealed class ValueWrapper : ElementBase
    {
        public ValueWrapper(StackValue wrapped)
        {
            this.wrapped = wrapped;
        }

        public override object GetField(FieldInfo field)
        {
            return this.wrapped.GetField(field);
        }

        public override void SetField(FieldInfo field, object value)
        {
            this.wrapped.SetField(field, value);
        }

        public override StackValue Clone()
        {
            // The new wrapper shares the same wrapped instance and does not clone it, so changes
            // through either wrapper reach the same value.
            return new ValueWrapper(this.wrapped);
        }

        public override object GetValue()
        {
            return this.wrapped.GetValue();
        }

        public override void SetValue(object value)
        {
            this.wrapped.SetValue(value);
        }

        public override Type GetUnderlyingType()
        {
            return this.wrapped.GetUnderlyingType();
        }

        private StackValue wrapped;
    }

    private sealed partial class ObjectValue : ValueBase
    {
        /// <summary>
        /// Compares with reference equality, so two separate boxes of equal numbers are not equal.
        /// ZeroFlag is set when both refer to the same object or both are null. SignFlag is set when
        /// only the left side is null. A null right side with a non-null left side gives 0.
        /// </summary>
        public static StackValue CompareValues(StackValue left, StackValue right)
        {
            object first = left.GetValue();
            object second = right.GetValue();
            int result = 0;
            if (first == second)
            {
                result |= Int32Value.ZeroFlag;
            }
            else if (first == null)
            {
                result |= Int32Value.SignFlag;
            }
            return new Int32Value(result);
        }

        public override object GetValue()
        {
            return this.boxed;
        }

        /// <summary>
        /// The copy holds the same reference, so a mutable object is shared and not copied.
        /// </summary>
        public override StackValue Clone()
        {
            return new ObjectValue(this.boxed);
        }

        public override void SetValue(object value)
        {
            this.boxed = value;
        }

        /// <summary>
        /// Reports object for every value, whatever the runtime type of the boxed reference.
        /// </summary>
        public override Type GetUnderlyingType()
        {
            return typeof(object);
        }

        private object boxed;
    }

    private abstract partial class StackValue
    {
        private int flags;

        /// <summary>
        /// Subclasses keep the underlying value; the virtual conversions below all read it through
        /// GetValue.
        /// </summary>
        public abstract void SetValue(object value);

        public abstract object GetValue();

        public abstract StackValue Clone();

        /// <summary>
        /// Convert maps a null value to zero and throws OverflowException when a value is out of
        /// range, for example 300 converted to Int16 works while 40000 throws.
        /// </summary>
        public virtual short ToInt16()
        {
            return Convert.ToInt16(this.GetValue());
        }

        public virtual double ToDouble()
        {
            return Convert.ToDouble(GetValue());
        }

        /// <summary>
        /// Subclasses that know their type override this; the base throws.
        /// </summary>
        public virtual Type GetUnderlyingType()
        {
            throw new InvalidOperationException();
        }

        public virtual char ToChar()
        {
            return Convert.ToChar(GetValue());
        }

        /// <summary>
        /// Enums are checked before the TypeCode switch because Type.GetTypeCode reports an enum
        /// type by its underlying integer code, so an enum would otherwise become a plain integer
        /// value.
        /// </summary>
        public unsafe StackValue ConvertTo(Type type)
        {
            if (type.IsEnum)
            {
                object obj = this.GetValue();
                if (obj != null)
                {
                    // A raw integer such as 2 is turned into the enum member with that value. A
                    // value that is already an Enum is kept as it is. A null value reaches
                    // EnumValue as null.
                    if (!(obj is Enum))
                    {
                        obj = Enum.ToObject(type, obj);
                    }
                }
                return new EnumValue((Enum)obj);
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    return new BoolValue(this.AsBool());
                case TypeCode.Char:
                    return new CharValue(this.ToChar());
                case TypeCode.SByte:
                    return new SByteValue(this.ToSByte());
                case TypeCode.Byte:
                    return new ByteValue(this.ToByte());
                case TypeCode.Int16:
                    return new Int16Value(this.ToInt16());
                case TypeCode.UInt16:
                    return new UInt16Value(this.ToUInt16());
                case TypeCode.Int32:
                    return new Int32Value(this.ToInt32());
                case TypeCode.UInt32:
                    return new UInt32Value(this.ToUInt32());
                case TypeCode.Int64:
                    return new Int64Value(this.AsInt64());
                case TypeCode.UInt64:
                    return new UInt64Value(this.AsUInt64());
                case TypeCode.Single:
                    return new SingleValue(this.ToSingle());
                case TypeCode.Double:
                    return new DoubleValue(this.ToDouble());
                default:
                    // IntPtr and UIntPtr are value types, so they have to be tested before
                    // IsValueType or they would go to FieldCopier. Other structs, decimal and
                    // DateTime included, go to FieldCopier.
                    if (type == typeof(IntPtr))
                    {
                        return new PointerValue(this.AsNativeInt());
                    }
                    if (type == typeof(UIntPtr))
                    {
                        return new NativeIntValue(this.ToUIntPtr());
                    }
                    if (type.IsValueType)
                    {
                        return new FieldCopier(this.GetValue());
                    }
                    // Pointer types are not value types, so they reach this point. The native
                    // address is boxed with Pointer.Box, which is the form TypedValue.AsNumber
                    // later unboxes. Strings and other references end in ObjectValue.
                    if (type.IsPointer)
                    {
                        return new TypedValue(Pointer.Box(this.AsNativeInt().ToPointer(), type), type);
                    }
                    return new ObjectValue(this.GetValue());
            }
        }

        public virtual ushort ToUInt16()
        {
            return Convert.ToUInt16(this.GetValue());
        }

        /// <summary>
        /// Convert throws OverflowException here for values outside 0 to 255, for example 256.
        /// </summary>
        public virtual byte ToByte()
        {
            return Convert.ToByte(this.GetValue());
        }

        public virtual sbyte ToSByte()
        {
            return Convert.ToSByte(this.GetValue());
        }

        public virtual bool IsNull()
        {
            return false;
        }

        public virtual uint ToUInt32()
        {
            return Convert.ToUInt32(this.GetValue());
        }

        public virtual float ToSingle()
        {
            return Convert.ToSingle(this.GetValue());
        }

        /// <summary>
        /// When the value is a boxed primitive but the field belongs to a struct, the primitive is
        /// used as an address: the struct is read from memory there with Marshal.PtrToStructure,
        /// and the field is then read from that copy.
        /// </summary>
        public virtual object GetField(FieldInfo field)
        {
            object obj = this.GetValue();
            if (obj != null && field.DeclaringType.IsValueType && obj.GetType().IsPrimitive)
            {
                obj = Marshal.PtrToStructure(this.AsNativeInt(), field.DeclaringType);
            }
            return field.GetValue(obj);
        }

        /// <summary>
        /// As with the other Convert-based conversions, a null value gives 0 and an out-of-range
        /// value such as a long above int.MaxValue throws OverflowException.
        /// </summary>
        public virtual int ToInt32()
        {
            return Convert.ToInt32(this.GetValue());
        }
    }
}

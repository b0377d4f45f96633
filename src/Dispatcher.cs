using System;
using System.Collections.Generic;

public partial class Dispatcher
{
    private void ExecuteBinary()
    {
        // The right operand is popped first because it was pushed last, so the left and right
        // order matches the push order.
        StackValue right = stack.Pop();
        StackValue left = stack.Pop();
        stack.Push(PointerValue.Modulo(left, right));
    }

    private void ExecuteCompare()
    {
        StackValue right = stack.Pop();
        StackValue left = stack.Pop();
        // The result pushed is a new value whose integer is the flag word from Compare, not a
        // value with flags attached.
        stack.Push(Int32Value.Compare(left, right));
    }

    private abstract class ElementBase : ValueBase
    {
        /// <summary>
        /// Every subclass reports null unless it overrides this.
        /// </summary>
        public override bool IsNull()
        {
            return true;
        }
    }

    private abstract class EntryTableBase
    {
        public abstract void Visit(int length);

        public abstract int Depth();
    }

    private abstract class ValueBase : StackValue
    {
        /// <summary>
        /// Numeric values are their own numeric view, so no conversion happens here.
        /// </summary>
        public override ValueBase AsNumber()
        {
            return this;
        }
    }

    private sealed partial class Int32Value : ValueBase
    {
        /// <summary>
        /// The flag constants are distinct powers of two, so they combine with | and are tested
        /// with &amp;.
        /// </summary>
        private const uint SignBit = 0x80000000u;
        public const int UnsignedFlag = 1;
        public const int ZeroFlag = 2;
        public const int SignFlag = 4;
        public const int OverflowFlag = 8;
        private const int CarryFlag = 32;

        private int value;

        public override ushort ToUInt16()
        {
            return (ushort)value;
        }

        public override long AsInt64()
        {
            return value;
        }

        public override bool AsBool()
        {
            return value != 0;
        }

        /// <summary>
        /// The product wraps modulo 2^32; flags are derived from the bit-31 signs of both operands
        /// and the wrapped product, and any flag set earlier can be added again by the unsigned or
        /// signed branch below.
        /// </summary>
        public static StackValue Multiply(StackValue left, StackValue right)
        {
            uint first = left.ToUInt32();
            uint second = right.ToUInt32();
            uint product = first * second;
            Int32Value result = new Int32Value((int)product);
            int flags = 0;
            if (((first ^ product) & (second ^ product) & SignBit) != 0)
            {
                flags |= OverflowFlag;
            }
            if (((first ^ ((first ^ second) & (second ^ product))) & SignBit) != 0)
            {
                flags |= CarryFlag;
            }
            // Unsignedness is read only from the right operand's flags; in that mode any nonzero
            // product sets CarryFlag.
            if ((right.GetFlags() & UnsignedFlag) != 0)
            {
                if (product != 0)
                {
                    flags |= CarryFlag;
                }
            }
            else
            {
                ulong wide = (ulong)(long)(int)product;
                if ((wide >> 63) != (product >> 31))
                {
                    flags |= OverflowFlag;
                }
            }
            result.SetFlags(flags);
            return result;
        }

        /// <summary>
        /// By De Morgan, ~a &amp; ~b equals ~(a | b), so this yields the same value and flags as
        /// BitwiseNor; ZeroFlag takes precedence, and SignFlag is set only for a nonzero result
        /// with bit 31 on, e.g. 0 and 0 give 0xFFFFFFFF with SignFlag.
        /// </summary>
        public static StackValue ComplementAnd(StackValue left, StackValue right)
        {
            uint result = ~left.ToUInt32() & ~right.ToUInt32();
            Int32Value value = new Int32Value((int)result);
            int flags = 0;
            if (result == 0)
            {
                flags |= ZeroFlag;
            }
            else if ((result >> 31) != 0)
            {
                flags |= SignFlag;
            }
            value.SetFlags(flags);
            return value;
        }

        public override Type GetUnderlyingType()
        {
            return typeof(int);
        }

        public static StackValue Divide(StackValue left, StackValue right)
        {
            // A zero divisor throws DivideByZeroException in either branch, and the signed
            // int.MinValue / -1 throws OverflowException.
            if ((right.GetFlags() & UnsignedFlag) != 0)
            {
                return new Int32Value((int)(left.ToUInt32() / right.ToUInt32()));
            }
            return new Int32Value(left.ToInt32() / right.ToInt32());
        }

        /// <summary>
        /// Returns a flag word: ZeroFlag when equal, SignFlag when left &lt; right, 0 when left &gt;
        /// right. Example: unsigned 1 vs 0xFFFFFFFF gives SignFlag, but signed 1 vs -1 gives 0.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right)
        {
            int flags = 0;
            // Signedness comes only from the right operand's flags, so 0x80000000 vs 1 gives
            // SignFlag when signed but 0 when unsigned.
            if ((right.GetFlags() & UnsignedFlag) != 0)
            {
                uint first = left.ToUInt32();
                uint second = right.ToUInt32();
                if (first == second)
                {
                    flags |= ZeroFlag;
                }
                else if (first < second)
                {
                    flags |= SignFlag;
                }
            }
            else
            {
                int first = left.ToInt32();
                int second = right.ToInt32();
                if (first == second)
                {
                    flags |= ZeroFlag;
                }
                else if (first < second)
                {
                    flags |= SignFlag;
                }
            }
            return new Int32Value(flags);
        }

        public static StackValue BitwiseNor(StackValue left, StackValue right)
        {
            uint result = ~(left.ToUInt32() | right.ToUInt32());
            Int32Value value = new Int32Value((int)result);
            int flags = 0;
            if (result == 0)
            {
                flags |= ZeroFlag;
            }
            else if ((result >> 31) != 0)
            {
                flags |= SignFlag;
            }
            value.SetFlags(flags);
            return value;
        }

        /// <summary>
        /// The count keeps only its low five bits, so 33 shifts by 1; the unsigned branch shifts
        /// zeros in (0xFFFFFFF8 gives 0x7FFFFFFC) while the signed one copies the sign (-8 gives
        /// -4).
        /// </summary>
        public static StackValue ShiftRight(StackValue left, StackValue right)
        {
            if ((right.GetFlags() & UnsignedFlag) != 0)
            {
                return new Int32Value((int)(left.ToUInt32() >> (right.ToInt32() & 31)));
            }
            return new Int32Value(left.ToInt32() >> (right.ToInt32() & 31));
        }

        public static StackValue Normalize(StackValue operand)
        {
            // AsUInt64 on the operand decides the range check; only the low 32 bits are kept, so
            // 0x1_0000_0005 becomes 5 with OverflowFlag, and 0x80000000 becomes int.MinValue with
            // OverflowFlag.
            ulong raw = operand.AsUInt64();
            int flags = 0;
            if (raw > int.MaxValue)
            {
                flags |= OverflowFlag;
            }
            Int32Value result = new Int32Value((int)raw);
            result.SetFlags(flags);
            return result;
        }

        public override object GetValue()
        {
            return value;
        }

        /// <summary>
        /// Zero-extends, so -1 gives 0xFFFFFFFF here while AsInt64 gives -1.
        /// </summary>
        public override ulong AsUInt64()
        {
            return (uint)value;
        }

        /// <summary>
        /// The sum wraps; OverflowFlag is set when both operands share a sign that the sum lacks,
        /// e.g. 0x7FFFFFFF + 1 = 0x80000000.
        /// </summary>
        public static StackValue Sum(StackValue left, StackValue right)
        {
            uint first = left.ToUInt32();
            uint second = right.ToUInt32();
            uint sum = first + second;
            Int32Value result = new Int32Value((int)sum);
            int flags = 0;
            if (((first ^ sum) & (second ^ sum) & SignBit) != 0)
            {
                flags |= OverflowFlag;
            }
            // For bit 31 this gives the carry out, e.g. 0xFFFFFFFF + 1: first^second has bit 31
            // set, second^sum does not, so first's bit 31 passes and CarryFlag is set.
            if (((first ^ ((first ^ second) & (second ^ sum))) & SignBit) != 0)
            {
                flags |= CarryFlag;
            }
            result.SetFlags(flags);
            return result;
        }

        public override UIntPtr ToUIntPtr()
        {
            return new UIntPtr((uint)value);
        }

        public override void SetValue(object newValue)
        {
            // Convert.ToInt32 throws for out-of-range or unconvertible input and rounds fractional
            // values to even, so 2.5 becomes 2.
            value = Convert.ToInt32(newValue);
        }

        public override float ToSingle()
        {
            return value;
        }

        public override char ToChar()
        {
            return (char)value;
        }

        public override double ToDouble()
        {
            return value;
        }

        public override IntPtr AsNativeInt()
        {
            return new IntPtr(value);
        }

        public override uint ToUInt32()
        {
            return (uint)value;
        }

        public override byte ToByte()
        {
            return (byte)value;
        }

        /// <summary>
        /// Flags are copied along with the value so a duplicated operand keeps its UnsignedFlag and
        /// other bits.
        /// </summary>
        public override StackValue Clone()
        {
            Int32Value copy = new Int32Value(value);
            copy.SetFlags(GetFlags());
            return copy;
        }

        public override short ToInt16()
        {
            return (short)value;
        }

        public static StackValue Modulo(StackValue left, StackValue right)
        {
            // The remainder takes the dividend's sign in the signed branch, so -7 % 2 is -1, while
            // the unsigned branch treats -7 as 0xFFFFFFF9 and gives 1.
            if ((right.GetFlags() & UnsignedFlag) != 0)
            {
                return new Int32Value((int)(left.ToUInt32() % right.ToUInt32()));
            }
            return new Int32Value(left.ToInt32() % right.ToInt32());
        }

        public static StackValue ShiftLeft(StackValue left, StackValue right)
        {
            // Shifts by the low five bits of the count, with no unsigned variant because a left
            // shift gives the same bits either way.
            return new Int32Value(left.ToInt32() << (right.ToInt32() & 31));
        }

        public override sbyte ToSByte()
        {
            return (sbyte)value;
        }

        public override int ToInt32()
        {
            return value;
        }
    }

    private sealed partial class EntryTable : EntryTableBase
    {
        /// <summary>
        /// Holds indices into Items rather than elements, so the same element can be stacked more
        /// than once.
        /// </summary>
        private Stack<int> IndexStack;
        private List<Element> Items;

        public Element PopItem()
        {
            // On an empty index stack this throws InvalidOperationException from Stack.Pop.
            return Items[IndexStack.Pop()];
        }

        public Element Peek()
        {
            return Items[IndexStack.Peek()];
        }

        /// <summary>
        /// Indices are pushed in ascending order, so the highest matching index ends on top;
        /// calling again without popping pushes duplicates.
        /// </summary>
        public override void Visit(int length)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].GetLength() == length)
                {
                    IndexStack.Push(i);
                }
            }
        }

        public int StackDepth()
        {
            return IndexStack.Count;
        }

        /// <summary>
        /// Returns a constant 0, unlike StackDepth which reports the number of pushed indices.
        /// </summary>
        public override int Depth()
        {
            return 0;
        }
    }
}

namespace Bluetooth.utils
{
    /// <summary>
    /// Narrowing conversions for the wire; a value out of the target's range throws
    /// OverflowException rather than being cut.
    /// </summary>
    public static class ConvertUtils
    {
        public static byte Int2UByte(int value) => checked((byte)value);

        public static sbyte Int2SByte(int value) => checked((sbyte)value);

        public static short Int2Short(int value) => checked((short)value);

        public static ushort Int2UShort(int value) => checked((ushort)value);

        public static int Long2Int(long value) => checked((int)value);

        public static uint Long2UInt(long value) => checked((uint)value);
    }
}

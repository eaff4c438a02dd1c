namespace CALTETIX.FWU.Common
{
	/// <summary>
	/// CRC of firmware data as the handset computes it over its staging area: CRC-16/CCITT-FALSE
	/// (polynomial 0x1021, initial value 0xFFFF, no reflection, no final XOR).
	/// </summary>
	public static class CRCCalculator
	{
		private const ushort polynomial = 0x1021;
		private const ushort initialValue = 0xFFFF;
		private const byte erasedByte = 0xFF;

		public static ushort GetCRC(byte[] data)
		{
			ushort crc = initialValue;
			foreach (byte value in data)
			{
				crc = Update(crc, value);
			}
			return crc;
		}

		/// <summary>
		/// CRC of an erased area of the given size, where every byte reads 0xFF.
		/// </summary>
		public static ushort GetCrcForEmptyArea(int size)
		{
			ushort crc = initialValue;
			for (int i = 0; i < size; i++)
			{
				crc = Update(crc, erasedByte);
			}
			return crc;
		}

		private static ushort Update(ushort crc, byte value)
		{
			crc ^= (ushort)(value << 8);
			for (int bit = 0; bit < 8; bit++)
			{
				crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ polynomial) : (ushort)(crc << 1);
			}
			return crc;
		}
	}
}

/*
 * Holds a decoded device info confirmation; the attribute-driven deserializer fills the indexed
 * fields in Index order, then CompleteDeserialize reads both trailing strings from the same
 * stream, whose position must sit just past field 10.
 */
using System;
using System.IO;
using System.Text;

namespace CALTETIX.FWU.Service
{
	#region Get Device Info

	[TagLengthValueBinarySerializable]
	struct DeviceInfoResponse
	{
		[TagLengthValueBinarySerializable(Index=0)]
		public byte deviceNumber;

		/// <summary>
		/// Status for the command.
		/// </summary>
		[TagLengthValueBinarySerializable(Index=1)]
		public Status status;

		[TagLengthValueBinarySerializable(Index=2)]
		public FWUModes mode;

		[TagLengthValueBinarySerializable(Index=3)]
		public int startAddress;

		[TagLengthValueBinarySerializable(Index=4)]
		public int size;

		[TagLengthValueBinarySerializable(Index=5)]
		public int eraseSctorSize;

		[TagLengthValueBinarySerializable(Index=6)]
		public int programBlockSize;

		[TagLengthValueBinarySerializable(Index=7)]
		public byte alignment;

		[TagLengthValueBinarySerializable(Index=8)]
		public LinkDate linkDate;

		/// <summary>
		/// Byte count CompleteDeserialize reads for deviceName; zero gives an empty string.
		/// </summary>
		[TagLengthValueBinarySerializable(Index=9)]
		public byte deviceNameLength;

		[TagLengthValueBinarySerializable(Index=10)]
		public byte deviceReleaseLabelLength;

		/// <summary>
		/// Carries no serializer attribute, so the reflection pass leaves it unset; only
		/// CompleteDeserialize assigns it.
		/// </summary>
		public string deviceName;
		public string releaseLabel;

		public void CompleteDeserialize(MemoryStream stream)
		{
			byte[] data = new byte[deviceNameLength];
			stream.Read(data, 0, deviceNameLength);
			deviceName = Encoding.ASCII.GetString(data);
			// The label bytes follow the name bytes, so this read must come second.
			data = new byte[deviceReleaseLabelLength];
			stream.Read(data, 0, deviceReleaseLabelLength);
			releaseLabel = Encoding.ASCII.GetString(data);
		}
	}
	#endregion
}

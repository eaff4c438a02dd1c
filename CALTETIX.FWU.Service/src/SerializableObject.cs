using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// Attribute class that can be used to indicate that reflection-based
	/// seraialization and deserialization shall be performed on an object.
	/// </summary>
	public abstract class SerializerAttribute : Attribute
	{		
		/// <summary>
		/// Sets the wire order of a member; members are written and read in ascending Index.
		/// </summary>
		private int index;

		/// <summary>
		/// Custom serialization made in the classes.
		/// </summary>
		protected abstract void CustomSerialization(object data, MemoryStream stream);

		/// <summary>
		/// Custom deserialization made in the classes.
		/// </summary>
		protected abstract object CustomDeserialization(MemoryStream stream, Type type);

		/// <summary>
		/// Gets the index.
		/// </summary>
		public int Index
		{
			get
			{
				return index;
			}
			set
			{
				index = value;
			}
		}
 
		/// <summary>
		/// The comparer that orders the serializers by their index.
		/// </summary>
		private static readonly SerializationOrderComparer OrderComparer = new SerializationOrderComparer();

		/// <summary>
		/// Compares serializers by their index.
		/// </summary>
		private class SerializationOrderComparer : IComparer
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			public SerializationOrderComparer()
			{
			}

			/// <summary>
			/// Compares the data contained in the two objects passed to it.
			/// </summary>
			/// <param name="serializer1">An object that is known to be of type SerializerAttribute.</param>
			/// <param name="serializer2">An object that is known to be of type SerializerAttribute.</param>
			public int Compare(object serializer1, object serializer2)
			{
				// Equal indexes compare as equal, so the sorted list treats them as one key and
				// the later member replaces the earlier. Indexes must be unique within a type.
				return ((SerializerAttribute)serializer1).Index - ((SerializerAttribute)serializer2).Index;
			}
		}

		/// <summary>
		/// Constructor for a serialization attribute.
		/// </summary>
		public SerializerAttribute()
		{
		}

		/// <summary>
		/// Serializes an object.
		/// </summary>
		/// <param name="data">The data that is to be serialized.</param>
		/// <param name="stream">The stream to which the data is to be serialized.</param>
		public void Serialize(object data, MemoryStream stream)
		{
			// Perform custom serialization
			CustomSerialization(data, stream);

			// CustomSerialization has already written the value itself; the member walk below adds
			// the attributed members of an object.
			if (data == null)
				return;

			Type type = data.GetType();

			// Iterate through all our members to see if there is any that also uses our attribute to perform serialization.
			SerializerAttribute rootSerializer = Attribute.GetCustomAttribute(type, this.GetType()) as SerializerAttribute;		

			// Only types carrying this same attribute class are walked; GetType() makes a subclass
			// look up its own attribute type.
			if (rootSerializer != null)
			{
				SerializerAttribute serializer = null;
				// Fields and properties share one ordering by Index, whatever their declaration
				// order.
				SortedList serializers = new SortedList(OrderComparer);
			
				// Serialize all fields
				FieldInfo[] fields = type.GetFields();

				// GetFields() returns public fields only, so private members are never written
				// even when attributed.
				foreach (FieldInfo field in fields)
				{
					serializer = Attribute.GetCustomAttribute(field, this.GetType()) as SerializerAttribute;
					
					if (serializer != null)
					{
						serializers[serializer] = field;  
					}
				}

				// Serialize all properties
				PropertyInfo[] properties = type.GetProperties();

				foreach (PropertyInfo property in properties)
				{
					serializer = Attribute.GetCustomAttribute(property, this.GetType()) as SerializerAttribute;
					
					if (serializer != null)
					{
						serializers[serializer] = property;  
					}
				}

				foreach (DictionaryEntry entry in serializers)
				{
					serializer = entry.Key as SerializerAttribute;
					
					if (entry.Value is FieldInfo)
					{
						// Each member is written by its own attribute instance, so that member's
						// Tag and Flexible settings apply.
						serializer.Serialize(((FieldInfo)entry.Value).GetValue(data), stream);
					}
					else if (entry.Value is PropertyInfo)
					{
						serializer.Serialize(((PropertyInfo)entry.Value).GetValue(data, null), stream);
					}
				}
			}
		}

		/// <summary>
		/// Deserializes a stream into an object.
		/// </summary>
		/// <param name="stream">The stream to from which the data is read.</param>
		/// <param name="type">The type to which the data shall be deserialized.</param>
		/// <returns>The deserialized object.</returns>
		public object Deserialize(MemoryStream stream, Type type)
		{
			object val;

			// Returns the value for primitives, strings and arrays, and a fresh instance for
			// objects, whose members are filled below.
			val = CustomDeserialization(stream, type);

			SerializerAttribute rootDeserializer = Attribute.GetCustomAttribute(type, this.GetType()) as SerializerAttribute;		

			if (rootDeserializer != null && val != null)
			{
				SerializerAttribute deserializer = null;
		
				SortedList deserializers = new SortedList(OrderComparer);
				FieldInfo[] fields = type.GetFields();

				foreach (FieldInfo field in fields)
				{
					deserializer = Attribute.GetCustomAttribute(field, this.GetType()) as SerializerAttribute;
					
					if (deserializer != null)
					{
						deserializers[deserializer] = field;  
					}
				}

				PropertyInfo[] properties = type.GetProperties();

				foreach (PropertyInfo property in properties)
				{
					deserializer = Attribute.GetCustomAttribute(property, this.GetType()) as SerializerAttribute;
					
					if (deserializer != null)
					{
						deserializers[deserializer] = property;  
					}
				}

				foreach (DictionaryEntry entry in deserializers)
				{
					object deserializedValue = null;
					deserializer = entry.Key as SerializerAttribute;

					if (entry.Value is FieldInfo)
					{
						FieldInfo field = entry.Value as FieldInfo;

						try
						{
							deserializedValue = deserializer.Deserialize(stream, field.FieldType);

							// A null result, such as a tag that did not match, leaves value-type
							// fields at their default and sets reference fields to null.
							if (deserializedValue != null)
							{
								// For a struct, val is a boxed copy; SetValue changes that box,
								// which is the object returned.
								field.SetValue(val, deserializedValue);
							}
							else if (!field.FieldType.IsValueType)
							{
								field.SetValue(val, null);
							}
						}
						catch (Exception e)
						{
							// The member name goes in as paramName so the failing field can be
							// identified.
							throw new ArgumentException("Invalid value encountered.", field.Name, e);
						}
					}
					else if (entry.Value is PropertyInfo)
					{
						PropertyInfo property = entry.Value as PropertyInfo;

						try
						{
							deserializedValue = deserializer.Deserialize(stream, property.PropertyType);

							if (deserializedValue != null)
							{
								// Property values are converted to the property type, which needs
								// IConvertible when the types differ.
								property.SetValue(val, Convert.ChangeType(deserializedValue, property.PropertyType), null);
							}
							else if (!property.PropertyType.IsValueType)
							{
								property.SetValue(val, null, null);
							}
						}
						catch (Exception e)
						{
							throw new ArgumentException("Invalid value encountered.", property.Name, e);
						}
					}
				}
			}

			return val;
		}

		/// <summary>
		/// Converts data from host to network representation.
		/// </summary>
		/// <param name="data">The data to convert.</param>
		public static void FromHostToNetworkRepresentation(byte[] data)
		{
			// The wire is big-endian, so on little-endian hosts the bytes are reversed; an int
			// 0x01020304 goes out as 01 02 03 04.
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(data);
			}
		}

		/// <summary>
		/// Converts data from network to host representation.
		/// </summary>
		/// <param name="data">The data to convert.</param>
		public static void FromNetworkToHostRepresentation(byte[] data)
		{
			// Reversing is its own inverse, so this matches the sending side.
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(data);
			}
		}
	}

	/// <summary>
	/// Provides accompanying serialization and description methods for 
	/// serializable objects using Tag-Length-Value notation.
	/// </summary>
	[AttributeUsage(System.AttributeTargets.All)]
	public class TagLengthValueBinarySerializableAttribute : SerializerAttribute
	{
	/// <summary>
	/// A zero length parameter.
	/// </summary>
	private const byte ZeroLength = 0;

	/// <summary>
	/// Name of the encoding used for strings.
	/// </summary>
	private const string ExtendedASCIIEncodingName = "Latin1";

	/// <summary>
	/// Default serialization class that serializes using binary encoding.
	/// </summary>
	private static readonly TagLengthValueBinarySerializableAttribute defaultAttribute;

	/// <summary>
	/// Tag that identifies the serializable object when serialoizing it and
	/// determining whether to deserialize it on the basis of a tag.
	/// Zero means no tag.
	/// </summary>
	private byte tag;
	
	/// <summary>
	/// Information whether the serialized object shall be preceded with a 
	/// length field. All non-primitive objects shall be prepended with its 
	/// length.
	/// </summary>
	private bool isFlexible;

	/// <summary>
	/// Information whether the serialized object shall be preceded with a 
	/// tag field that identifies the object.
	/// </summary>
	private bool isTagged;

	/// <summary>
	/// Gets the default serializer.
	/// </summary>
	public static TagLengthValueBinarySerializableAttribute Default
	{
		get
		{
			return defaultAttribute;
		}
	}

	/// <summary>
	/// Gets whether the object is serialized with a tag.
	/// </summary>
	public bool Tagged
	{
		get
		{
			return isTagged;
		}
	}

	/// <summary>
	/// Default serialization class that serializes using binary encoding.
	/// </summary>
	public byte Tag
	{
		get
		{
			return tag;
		}
		set
		{
			tag = value;
			// Any assignment turns tagging on, zero included, so Tag=0 still writes a tag byte.
			isTagged = true;
		}
	}
	
	/// <summary>
	/// Gets a value indicating whether the object shall be preceded with a 
	/// length field. Usefull for example when there is a variable length
	/// serializable object in the object and when the length information 
	/// is to be expected or needed by the receiver.
	/// </summary>
	public bool Flexible
	{
		get
		{
			return isFlexible;
		}
		set
		{
			isFlexible = value;
		}
	}

	/// <summary>
	/// Gets a value indicating whether fixed length arrays shall have fix
	/// length information prepended in the message.
	/// </summary>
	private bool serializeArrayLength;

	public bool SerializeArrayLength
	{
		get
		{
			return serializeArrayLength;
		}
		set
		{
			serializeArrayLength = value;
		}
	}

		/// <summary>
		/// Static constructor that instantiates 
		/// </summary>
		static TagLengthValueBinarySerializableAttribute()
		{
			// Used for array elements whose type has no attribute: no tag, no length byte, array
			// count on.
			defaultAttribute = new TagLengthValueBinarySerializableAttribute();
		}

		/// <summary>
		/// Constructor. Sets default values to non-existent.
		/// </summary>
		public TagLengthValueBinarySerializableAttribute()
		{
			tag = 0;
			isFlexible = false;
			isTagged = false;
			// Arrays carry a one-byte element count unless this is turned off.
			serializeArrayLength = true;
		}

		/// <summary>
		/// Custom serialization made in the classes.
		/// </summary>
		protected override void CustomSerialization(object data, MemoryStream stream)
		{
			// No data, no serialization
			if (data == null)
				return;

			Type type = data.GetType();

			if (type.Equals(typeof(string)))
			{
				// Encode in ASCII
				byte[] val = Encoding.GetEncoding(ExtendedASCIIEncodingName).GetBytes((string)data);
				// Strings go through the array path as Latin1 bytes: "AB" becomes 02 41 42, and
				// the tag and length settings apply only to the count byte.
				CustomSerialization(val, stream);
			}
			else if (type.IsArray)
			{
				// Cast to an array
				Array array = data as Array;

				// Serialize length
				if (SerializeArrayLength)
				{
					// The count is one byte, so 300 elements are written as 44. This attribute's
					// Tag and Flexible apply to the count, putting a tag before it.
					CustomSerialization((byte)array.Length, stream);
				}

				// Serialize element type
				SerializerAttribute deserializer = Attribute.GetCustomAttribute(type.GetElementType(), typeof(TagLengthValueBinarySerializableAttribute)) as SerializerAttribute;		
			
				if (deserializer == null)
				{
					deserializer = Default; 
				}

				foreach(object element in array)
				{
					// Each element goes through Serialize, so elements of an attributed type get
					// their members written.
					deserializer.Serialize(element, stream);
				}
			}
			else
			{
				// Save the position at which the length field is to be written
				long lengthPosition = 0;

				// Add tag if to be used
				if (Tagged)
				{
					stream.WriteByte(tag);
				}

				// Add length field for non-primitives
				if (Flexible)
				{
					// Writes a placeholder length byte that is filled in once the value's size is
					// known.
					lengthPosition = stream.Position;
					stream.WriteByte(ZeroLength);
				}

				// If the type is an enum we need to get the underlying type
				if (type.IsEnum)
				{
					type = Enum.GetUnderlyingType(type);
				}

				if (type.IsPrimitive)
				{
					// Special case if one byte
					if (type.Equals(typeof(byte)))
					{
						// A single byte needs no reordering.
						stream.WriteByte((byte)data);
					}
					else if (type.Equals(typeof(sbyte)))
					{
						stream.WriteByte(unchecked((byte)(sbyte)data));
					}
					else // Get method for converting to byte[]
					{
						// Only types with a matching BitConverter.GetBytes overload are written; byte
						// and sbyte are handled above.
						MethodInfo convertMethod = typeof(BitConverter).GetMethod("GetBytes", new Type[]{type});

						// A byte converter method existed
						if (convertMethod != null)
						{
							byte[] val = (byte[])convertMethod.Invoke(null, new object[]{data});
							FromHostToNetworkRepresentation(val);
							stream.Write(val, 0, val.Length);
						}
					}
				}

				// Only write length for non-primitives
				if (Flexible)
				{
					long bytesWritten = stream.Position - lengthPosition;
					// Goes back to the placeholder; for an int, bytesWritten is 1 + 4 = 5.
					stream.Seek(-bytesWritten, SeekOrigin.Current);

					if (type.IsPrimitive)
					{
						// The length excludes its own byte, so an int gets 4.
						stream.WriteByte((byte)(bytesWritten - 1));
					}
					else
					{
						// Members are written to a scratch stream only to measure them; the
						// members themselves follow through Serialize's member walk. Lengths above
						// 255 wrap.
						MemoryStream innerStream = new MemoryStream();

						// Serialize all fields
						FieldInfo[] fields = type.GetFields();
						SerializerAttribute deserializer = null;

						foreach (FieldInfo field in fields)
						{
							deserializer = Attribute.GetCustomAttribute(field, this.GetType()) as SerializerAttribute;
					
							if (deserializer != null)
							{
								deserializer.Serialize(field.GetValue(data), innerStream);
							}
						}

						PropertyInfo[] properties = type.GetProperties();

						foreach (PropertyInfo property in properties)
						{
							deserializer = Attribute.GetCustomAttribute(property, this.GetType()) as SerializerAttribute;

							if (deserializer != null)
							{
								deserializer.Serialize(property.GetValue(data, null), innerStream);
							}
						}

						stream.WriteByte((byte)innerStream.Length);
					}
					// Returns to the end so later writes append after the value.
					stream.Seek(0, SeekOrigin.End);
				}
			}
		}

		/// <summary>
		/// Custom deserialization.
		/// </summary>
		protected override object CustomDeserialization(MemoryStream stream, Type type)
		{
			object val = null;

			// Decode ASCII
			if (type.Equals(typeof(string)))
			{
				// A string is read as a byte array, count first, and is null when that array is
				// absent.
				byte[] buf = (byte[])CustomDeserialization(stream, typeof(byte[]));

				if (buf != null)
				{
					val = Encoding.GetEncoding(ExtendedASCIIEncodingName).GetString(buf);
				}
			}
			else if (type.IsArray)
			{
				// Data must begin with a length field to be able to create an instance with a defined size;
				// an array written without one takes the rest of the message
				object length = SerializeArrayLength ? CustomDeserialization(stream, typeof(byte)) : (object)(int)(stream.Length - stream.Position);

				// Null means the count's tag did not match, so the array stays null.
				if (length != null)
				{
					Type elementType = type.GetElementType();

					// Deserialize element type
					SerializerAttribute deserializer = Attribute.GetCustomAttribute(elementType, this.GetType()) as SerializerAttribute;		
			
					if (deserializer == null)
					{
						deserializer = Default; 
					}

					// Create a new array instance of the correct size
					Array array = (Array)Activator.CreateInstance(type, new object[]{length});

					for (int index = 0; index < array.Length; index++)
					{
						array.SetValue(deserializer.Deserialize(stream, elementType), new long[]{index});
					}

					val = array;
				}
			}
			else
			{
				// Is the type declared to be an enum, convert to underlying type
				Type binaryType = type;
				// Marks that no length byte was read; the type's natural size is used instead.
				int fieldLength = Int32.MinValue;

				// If tag must exist but didn't return null
				if (Tagged)
				{
					// ReadByte returns -1 at the end of the stream.
					int nextTag = stream.ReadByte();

					// On a mismatch the byte is pushed back and null is returned, so the member
					// counts as absent and the next member can read that byte. At the end of the
					// stream there is nothing to push back.
					if (nextTag != tag)
					{
						if (nextTag >= 0)
							stream.Seek(-Marshal.SizeOf(typeof(byte)), SeekOrigin.Current);

						return val;
					}
				}

				if (Flexible)
				{
					// A -1 at the end of the stream is treated as no length.
					fieldLength = stream.ReadByte();
				}

				// If the type is an enum we need to get the underlying type to convert it correctly
				if (type.IsEnum)
				{
					binaryType = Enum.GetUnderlyingType(type);
				}

				// Primitives are assumed to be of fixed length
				if (binaryType.IsPrimitive)
				{
					if (fieldLength < 0)
						fieldLength = Marshal.SizeOf(binaryType);

					// The buffer holds whichever is larger; an int with length 6 reads 6 bytes,
					// and after reversal the value comes from the last 4.
					int actualLength = Marshal.SizeOf(binaryType);

					// Read the data from the stream
					byte[] data = new byte[Math.Max(actualLength, fieldLength)];
					stream.Read(data, 0, fieldLength);
					FromNetworkToHostRepresentation(data);

					// Special case for byte
					if (binaryType.Equals(typeof(byte)) && data.Length > 0)
					{
						val = data[0];
					}
					else
					{
						// The method name is built from the type name, for example ToInt32 or
						// ToUInt16.
						MethodInfo byteConverter = typeof(BitConverter).GetMethod(String.Concat("To", binaryType.Name), new Type[]{typeof(byte[]), typeof(int)});

						// A byte converter method existed
						if (byteConverter != null)
						{
							val = byteConverter.Invoke(null, new object[]{data, 0});
						}
					}

					// Parse enum
					if (type.IsEnum)
					{
						// Enum.GetName returns null for an undefined value, and Parse then throws,
						// so only defined members are accepted.
						val = Enum.Parse(type, Enum.GetName(type, val));
					}
				}
				// Else this is a serializable object that can contain non-primitives
				else
				{
					// For a serializable class, create an instance to store the data
					val = Activator.CreateInstance(type);
				}
			}

			return val;
		}
	}
}

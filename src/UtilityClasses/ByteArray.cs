/*
 * Collects written bytes in an in-memory stream and returns them all as one array.
 */
using System.IO;

public class ByteArray
{
	
	private MemoryStream stream; 
	private BinaryWriter writer; 
	
	public ByteArray() {
		stream = new MemoryStream ();
		writer = new BinaryWriter (stream);
	}
	
	public void writeByte(byte value) {
		writer.Write(value);
	}
	
	public byte[] GetAllBytes() {
		byte[] data = new byte[stream.Length];
		// Rewinds so reading starts at the first byte; afterwards the position is at the end, so
		// later writes append.
		stream.Position = 0;
		stream.Read(data, 0, data.Length);
		return data;
	}
	
}

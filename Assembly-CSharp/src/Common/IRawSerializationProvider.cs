/*
 * Creates Json.NET readers and writers over a stream the caller supplies.
 */
using System.IO;
using Newtonsoft.Json;

namespace Common
{
	// provides raw binary reader/writer
	public interface IRawSerializationProvider
	{
		JsonWriter CreateWriter(Stream output);
		JsonReader CreateReader(Stream input);
	}
}

/*
 * Converts an NdataPathHandler to and from Base64 text of its protobuf encoding, using a private
 * runtime type model with automatic compilation turned off.
 */
using System;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

public class NdataPathSerializer
{
    private readonly RuntimeTypeModel _model;

    public NdataPathSerializer()
    {
        _model = TypeModel.Create();
        _model.AutoCompile = false;
    }

    /// <summary>
    /// Creates or overwrites the file, writing the Base64 text followed by a line break, and
    /// returns the text without the break.
    /// </summary>
    public string SerializeToFile(NdataPathHandler ndataHandler, string path)
    {
        string serializedData;
        using (var ms = new MemoryStream())
        {
            _model.Serialize(ms, ndataHandler);
            serializedData = Convert.ToBase64String(ms.ToArray());
        }

        using (var fs = new FileStream(path, FileMode.Create))
        {
            var sr = new StreamWriter(fs);
            sr.WriteLine(serializedData);
            sr.Close();
            fs.Close();
        }

        return serializedData;
    }

    /// <summary>
    /// Input must be Base64, such as the output of SerializeToFile; otherwise FormatException is
    /// thrown.
    /// </summary>
    public NdataPathHandler Deserialize(string data)
    {
        byte[] byteArrData = Convert.FromBase64String(data);
        using (var ms = new MemoryStream(byteArrData))
        {
            var ndataPathHandler = _model.Deserialize(ms, null, typeof (NdataPathHandler)) as
                NdataPathHandler;
            return ndataPathHandler;
        }
    }
}

/*
 * Two encoding contracts: IEncoder writes encoded or decoded bytes to a Stream and returns an int,
 * while ITranslator works block-wise between caller-supplied byte arrays at given offsets.
 */
using System.IO;

namespace BC.Utilities.Encoders {

internal interface IEncoder {
    int Encode(byte[] data, int off, int length, Stream outStream);
    int Decode(byte[] data, int off, int length, Stream outStream);
    int DecodeString(string data, Stream outStream);
}

internal interface ITranslator {
    int GetEncodedBlockSize();
    int Encode(byte[] input, int inOff, int length, byte[] outBytes, int outOff);
    int GetDecodedBlockSize();
    int Decode(byte[] input, int inOff, int length, byte[] outBytes, int outOff);
}
}

// Stand-in for the WavUtility script (a PCM WAV file to an AudioClip): parses the RIFF chunks and the
// 8/16/24/32-bit PCM samples of any number of channels.
using System;
using System.Text;
using UnityEngine;

public static class WavUtility
{
    public static AudioClip ToAudioClip(byte[] _fileBytes, int _offsetSamples = 0, string _name = "wav")
    {
        int _channels = 0, _frequency = 0, _bits = 0;
        int _position = 12;
        while (_position + 8 <= _fileBytes.Length)
        {
            string _chunk = Encoding.ASCII.GetString(_fileBytes, _position, 4);
            int _size = BitConverter.ToInt32(_fileBytes, _position + 4);
            if (_chunk == "fmt ")
            {
                _channels = BitConverter.ToInt16(_fileBytes, _position + 10);
                _frequency = BitConverter.ToInt32(_fileBytes, _position + 12);
                _bits = BitConverter.ToInt16(_fileBytes, _position + 22);
            }
            else if (_chunk == "data")
            {
                int _bytes = _bits / 8;
                int _count = Math.Min(_size, _fileBytes.Length - _position - 8) / _bytes;
                var _data = new float[_count];
                for (int i = 0; i < _count; i++)
                {
                    int _at = _position + 8 + i * _bytes;
                    _data[i] = _bits switch
                    {
                        8 => (_fileBytes[_at] - 128) / 128f,
                        16 => BitConverter.ToInt16(_fileBytes, _at) / 32768f,
                        24 => ((_fileBytes[_at] | _fileBytes[_at + 1] << 8 | (sbyte)_fileBytes[_at + 2] << 16)) / 8388608f,
                        _ => BitConverter.ToInt32(_fileBytes, _at) / 2147483648f,
                    };
                }
                AudioClip _clip = AudioClip.Create(_name, _count / _channels, _channels, _frequency, false);
                _clip.SetData(_data, _offsetSamples);
                return _clip;
            }
            _position += 8 + _size + (_size & 1);
        }
        throw new FormatException("No PCM data in the WAV file");
    }
}

/*
 * Two ISoundResource forms that each produce an AudioClip on request. One returns a clip it
 * already holds; the other decodes MP3 bytes with NLayer into a new clip on each call.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GeServerAgent.Utility;
using NLayer;
using UniRx;
using UnityEngine;

namespace Gemini.Resource.Sound
{
    public class AudioClipResource : ISoundResource
    {
        private AudioClip clip;
        public string Key { get; }

        public AudioClipResource(string key, AudioClip clip)
        {
            Key = key;
            this.clip = clip;
        }

        public Task<AudioClip> LoadAudioClipAsync() => Task.FromResult(clip);
    }

    public class Mp3Resource : ISoundResource
    {
        private byte[] mp3Data;
        public string Key { get; }

        public Mp3Resource(string key, byte[] mp3Data)
        {
            Key = key;
            this.mp3Data = mp3Data;
        }

        /// <summary>
        /// Samples are read in chunks of up to 32763 floats, waiting a frame between chunks so
        /// decoding is spread across frames. Any exception is logged and null is returned.
        /// </summary>
        public async Task<AudioClip> LoadAudioClipAsync()
        {
            try
            {
                var mp3 = new MpegFile(new MemoryStream(mp3Data));

                // The buffer holds mp3.Length / 4 floats, one per four bytes of decoded data.
                float[] floats = new float[mp3.Length / 4];

                int offset = 0;
                int size = 32763;
                while (true)
                {
                    var count = mp3.ReadSamples(floats, offset, Math.Min(size, floats.Length - offset));
                    if (count == 0) break;
                    offset += count;

                    await Observable.NextFrame();

                    if (offset >= floats.Length) break;
                }

                // Samples are interleaved, so the per-channel count is the total divided by the
                // channel count: 88200 floats in stereo make a 44100-sample clip.
                var sampleNum = floats.Length / mp3.Channels;
                var samplingRate = mp3.SampleRate;
                var channel = mp3.Channels;

                var clip = AudioClip.Create(string.Empty, sampleNum, channel, samplingRate, false);
                clip.SetData(floats, 0);

                return clip;
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
                return null;
            }
        }
    }
}

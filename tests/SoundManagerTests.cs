/*
 * Checks the WAV bytes that SoundManager synthesises: nothing while muted, sample peaks
 * proportional to Volume, and a distinct file with a RIFF header for every sound.
 */
using System.Linq;
using Xunit;

namespace FocusLock.Tests
{
    public class SoundManagerTests
    {
        /// <summary>
        /// Skips the 44-byte header (12 RIFF, 24 fmt, 8 data) and reads each little-endian 16-bit
        /// sample.
        /// </summary>
        private static int Peak(byte[] wave)
        {
            int peak = 0;
            for (int i = 44; i + 1 < wave.Length; i += 2)
            {
                peak = System.Math.Max(peak, System.Math.Abs((int)System.BitConverter.ToInt16(wave, i)));
            }
            return peak;
        }

        [Fact]
        public void MutedGivesNoSound()
        {
            SoundManager sound = new SoundManager { IsMuted = true };

            Assert.Null(sound.CreateTimerWave());
            Assert.Null(sound.CreateEndWave());
        }

        [Fact]
        public void VolumeScalesTheSamples()
        {
            SoundManager quiet = new SoundManager { Volume = 20, EndSound = EndSoundType.Bell };
            SoundManager loud = new SoundManager { Volume = 80, EndSound = EndSoundType.Bell };

            int quietPeak = Peak(quiet.CreateEndWave());
            int loudPeak = Peak(loud.CreateEndWave());

            // Amplitude is linear in Volume, so 80 against 20 gives four times the peak. The ±4
            // margin covers the truncation of each sample to a short, which can lose up to 1
            // before scaling.
            Assert.InRange(loudPeak, quietPeak * 4 - 4, quietPeak * 4 + 4);
            // At volume 0 the amplitude is 0, so a file is still produced but every sample is 0.
            Assert.Equal(0, Peak(new SoundManager { Volume = 0 }.CreateTimerWave()));
        }

        [Fact]
        public void EachSoundHasItsOwnSamples()
        {
            SoundManager sound = new SoundManager();
            byte[][] waves = System.Enum.GetValues(typeof(TimerSoundType)).Cast<TimerSoundType>()
                .Select(type => { sound.TimerSound = type; return sound.CreateTimerWave(); })
                .Concat(System.Enum.GetValues(typeof(EndSoundType)).Cast<EndSoundType>()
                    .Select(type => { sound.EndSound = type; return sound.CreateEndWave(); }))
                .ToArray();

            // Eleven timer tones plus six end tones make 17. The bytes are compared as Base64
            // strings because Distinct on arrays compares references.
            Assert.Equal(17, waves.Select(System.Convert.ToBase64String).Distinct().Count());
            Assert.All(waves, wave => Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wave, 0, 4)));
        }
    }
}

using System;
using System.IO;
using System.Media;

namespace FocusLock
{
    /// <summary>
    /// Holds the sound settings and plays previews of the timer and end sounds. The sounds are
    /// synthesised as 16-bit mono PCM WAV in memory, so no sound files are needed.
    /// </summary>
    public class SoundManager
    {
        private const int SampleRate = 22050;

        // One row per sound, in enum order: start and end pitch (Hz), length (ms), decay per
        // second, and the pitch ratio and weight of one overtone.
        private static readonly double[,] TimerTones =
        {
            { 2000, 2000, 30, 150, 2.0, 0.3 },   // ClassicTick
            { 3200, 3000, 20, 250, 1.5, 0.4 },   // ClockTick
            { 1500, 1500, 50, 80, 2.0, 0.2 },    // Metronome
            { 1000, 1000, 150, 0, 3.0, 0.3 },    // DigitalBeep
            { 800, 800, 25, 200, 2.0, 0.1 },     // SoftClick
            { 400, 150, 60, 60, 2.0, 0.2 },      // Pop
            { 900, 880, 80, 60, 2.7, 0.5 },      // WoodBlock
            { 1320, 1320, 400, 8, 2.76, 0.3 },   // SoftBell
            { 600, 1800, 120, 25, 2.0, 0.1 },    // WaterDrop
            { 1760, 1760, 500, 6, 2.0, 0.4 },    // Ding
            { 250, 200, 40, 120, 3.1, 0.4 },     // FingerTap
        };

        private static readonly double[,] EndTones =
        {
            { 2093, 2093, 1500, 2, 1.5, 0.5 },   // WindChime
            { 880, 880, 1500, 2.5, 2.76, 0.5 },  // Bell
            { 2500, 4000, 300, 4, 2.0, 0.2 },    // BirdChirp
            { 523, 523, 1200, 3, 2.0, 0.4 },     // Piano
            { 660, 660, 800, 0, 1.5, 0.3 },      // SoftAlert
            { 3136, 3136, 1000, 4, 2.0, 0.3 },   // Crystal
        };

        private SoundPlayer _previewPlayer;

        public int Volume { get; set; } = 80;
        public bool IsMuted { get; set; }
        public TimerSoundType TimerSound { get; set; }
        public EndSoundType EndSound { get; set; }
        public int TickInterval { get; set; } = 1000;

        public void TestTimerSound()
        {
            PlayPreview(CreateTimerWave());
        }

        public void TestEndSound()
        {
            PlayPreview(CreateEndWave());
        }

        public void StopPreview()
        {
            if (_previewPlayer != null)
            {
                _previewPlayer.Stop();
                _previewPlayer.Dispose();
                _previewPlayer = null;
            }
        }

        /// <summary>
        /// The WAV file of the chosen timer sound, or null while muted.
        /// </summary>
        internal byte[] CreateTimerWave()
        {
            return IsMuted ? null : Synthesize(TimerTones, (int)TimerSound);
        }

        /// <summary>
        /// The WAV file of the chosen end sound, or null while muted.
        /// </summary>
        internal byte[] CreateEndWave()
        {
            return IsMuted ? null : Synthesize(EndTones, (int)EndSound);
        }

        private void PlayPreview(byte[] wave)
        {
            StopPreview();
            if (wave == null) return;
            _previewPlayer = new SoundPlayer(new MemoryStream(wave));
            _previewPlayer.Play();
        }

        private byte[] Synthesize(double[,] tones, int row)
        {
            double startPitch = tones[row, 0];
            double endPitch = tones[row, 1];
            double seconds = tones[row, 2] / 1000.0;
            double decay = tones[row, 3];
            double overtoneRatio = tones[row, 4];
            double overtoneWeight = tones[row, 5];

            int sampleCount = (int)(SampleRate * seconds);
            double amplitude = 30000.0 * Volume / 100.0 / (1 + overtoneWeight);
            double fade = 0.005 * SampleRate;
            double phase = 0;

            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(new[] { 'R', 'I', 'F', 'F' });
                writer.Write(36 + sampleCount * 2);
                writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SampleRate);
                writer.Write(SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(new[] { 'd', 'a', 't', 'a' });
                writer.Write(sampleCount * 2);

                for (int i = 0; i < sampleCount; i++)
                {
                    double t = (double)i / SampleRate;
                    double pitch = startPitch + (endPitch - startPitch) * i / sampleCount;
                    phase += 2 * Math.PI * pitch / SampleRate;
                    // A 5 ms fade at both ends keeps the sound free of clicks at its edges.
                    double envelope = Math.Exp(-decay * t) * Math.Min(1.0, Math.Min(i, sampleCount - i) / fade);
                    double wave = Math.Sin(phase) + overtoneWeight * Math.Sin(phase * overtoneRatio);
                    writer.Write((short)(amplitude * envelope * wave));
                }
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}

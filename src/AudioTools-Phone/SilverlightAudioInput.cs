/*
 * Captures microphone audio through the Silverlight capture API, using the default capture device.
 * The constructor connects that device to a CaptureSource and attaches a SilverlightAudioSink,
 * which converts the samples and raises them back through this object. Start and Stop switch the
 * source on and off and update the recording flag. A shared instance held in a static field is
 * exposed through Current.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace audiotools
{
    public class SilverlightAudioInput : AudioInput
    {
        AudioSink sink;
        AudioCaptureDevice device;
        AudioFormat format;
        CaptureSource source;

        public static SilverlightAudioInput Current
        {
            get { return current.Instance; }
        }

        public override void Start()
        {
            source.Start();
            isrecording = true;
        }

        public override void Stop()
        {
            source.Stop();
            isrecording = false;
        }

        public SilverlightAudioInput()
        {
            if (!CaptureDeviceConfiguration.AllowedDeviceAccess)
                CaptureDeviceConfiguration.RequestDeviceAccess();
            device = CaptureDeviceConfiguration.GetDefaultAudioCaptureDevice();
            if (device == null) throw new Exception("Can't get capture device!");



            // First throws when no supported format is 16-bit and above 11025 samples per second,
            // so construction fails on such a device.
            format = device.SupportedFormats.Where(af => af.BitsPerSample == 16 && af.SamplesPerSecond > 11025).First();
            device.DesiredFormat = format;
            // Asks for 100 ms audio frames, so each OnSamples call in the sink receives about that
            // much audio.
            device.AudioFrameSize = 100;

            source = new CaptureSource();
            source.AudioCaptureDevice = device;

            sink = new SilverlightAudioSink(this);
            sink.CaptureSource = source;

            isrecording = false;

        }

        static Lazy<SilverlightAudioInput> current =
            new Lazy<SilverlightAudioInput>();
    }
}

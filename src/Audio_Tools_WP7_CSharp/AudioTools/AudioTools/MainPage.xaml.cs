/*
 * Runs a live audio analyser page with four pivot views: spectrum (FFT), real-time analyser (RTA),
 * waveform and level meters. The constructor loads settings, starts the XNA dispatcher pump,
 * builds the audio Pipeline and registers rendering and evaluation jobs with Processor. Those jobs
 * report back through the *Done callbacks, which copy rendered pixels into displayed bitmaps or
 * resize the meter bars and labels. Pivot loading and unloading turn job Visible flags on and off
 * and swap the application bar menu. Touch handlers turn short taps and vertical drags into mode
 * toggles and scale changes. Display toggles are saved on navigating away and the pipeline is
 * rebuilt from settings on returning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;
using Microsoft.Phone.Tasks;

namespace audiotools
{
    public sealed partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Compared with the stored "internalversion" setting in the constructor; a smaller stored
        /// value shows the warning popup again and rewrites the default settings.
        /// </summary>
        private const int internalVersion = 5;
        /// <summary>
        /// Twelve semitone names starting at A; NoteEvaluationDone indexes this with FFT.note, so
        /// that value must stay within 0 to 11.
        /// </summary>
        private string[] notes = { "A-", "A#", "B-", "C-", "C#", "D-", "D#", "E-", "F-", "F#", "G-", "G#" };
        private DispatcherTimer dispatcherTimer = null;

        /// <summary>
        /// Created once in the constructor and handed to Processor; its Frequency drives the FFT
        /// axis labels.
        /// </summary>
        private Pipeline audioPipeline = null;

        private FFTRenderer fftRenderer = null;
        private RenderingJob fftRendering = null;
        private RTARenderer rtaRenderer = null;
        private RenderingJob rtaRendering = null;
        private WaveRenderer waveRenderer = null;
        private RenderingJob waveRendering = null;

        /// <summary>
        /// Meter and note evaluators run unprocessed, so they read the signal before the pipeline's
        /// signal processors (see the constructor).
        /// </summary>
        private EvaluationJob meterEvaluation = null;
        private EvaluationJob noteEvaluation = null;

        /// <summary>
        /// True only while the user has started capture with the activity button; page navigation
        /// reads it to decide whether to pause and resume Processor.
        /// </summary>
        private bool wasProcessing = false;

        private int refreshcounter = 0;
        /// <summary>
        /// Twenty-two meter columns built in the constructor; index 0 is the wide accent-coloured
        /// bar, the rest are narrow.
        /// </summary>
        private Rectangle[] meterRects;
        /// <summary>
        /// Average-SPL marker bar, shown only in SPL mode by setMeterLabels and resized by
        /// MeterEvaluationDone.
        /// </summary>
        private Rectangle SplAvg;
        private ApplicationBarIconButton settingsIcon;
        private ApplicationBarMenuItem miOptions;
        private ApplicationBarMenuItem miAbout;
        private ApplicationBarMenuItem miLogarithmic;
        private ApplicationBarMenuItem miRtaLogarithmic;
        private ApplicationBarMenuItem miFftSmooth;
        private ApplicationBarMenuItem miRtaSmooth;

        /// <summary>
        /// Builds the menu items once; the FFT, RTA, SPL and wave menus reuse these instances.
        /// Captions name the action a click will perform, so a view currently logarithmic shows
        /// "linear".
        /// </summary>
        private void SetupMenuItems()
        {
            miOptions = new ApplicationBarMenuItem("options");
            miOptions.Click += showSettings;
            miAbout= new ApplicationBarMenuItem("about");
            miAbout.Click += showAbout;

            // Settings are read here, before ReconfigurePipeline runs, so the captions must agree
            // with the same keys that ReconfigurePipeline later applies to the renderers.
            bool logarithmic=Settings.GetBool("fftlog");
            miLogarithmic = new ApplicationBarMenuItem(logarithmic ? "linear" : "logarithmic");
            miLogarithmic.Click += fftLogarithmic;

            logarithmic = Settings.GetBool("rtalog");
            miRtaLogarithmic = new ApplicationBarMenuItem(logarithmic ? "linear" : "logarithmic");
            miRtaLogarithmic.Click += rtaLogarithmic;

            bool smooth = Settings.GetBool("rtasmooth");
            miRtaSmooth = new ApplicationBarMenuItem(smooth ? "raw graph":"smooth graph");
            miRtaSmooth.Click += rtaSmooth;

            miFftSmooth = new ApplicationBarMenuItem("smooth");
            miFftSmooth.Click += fftSmooth;
        }
        private void showAbout(object sender, System.EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }
        /// <summary>
        /// Flips median smoothing on the RTA renderer and sets the caption to the opposite action;
        /// the new state is persisted only in OnNavigatingFrom.
        /// </summary>
        private void rtaSmooth(object sender, System.EventArgs e)
        {
            if (rtaRenderer != null)
            {
                if (rtaRenderer.MedianSmoothing)
                {
                    miRtaSmooth.Text = "smooth graph";
                    rtaRenderer.MedianSmoothing = false;
                }
                else
                {
                    miRtaSmooth.Text = "raw graph";
                    rtaRenderer.MedianSmoothing =  true;
                }
            }

        }
        private void fftSmooth(object sender, System.EventArgs e) 
        {
            if (fftRenderer != null)
            {
                if (fftRenderer.MedianSmoothing)
                {
                    miFftSmooth.Text = "unsmooth";
                    fftRenderer.MedianSmoothing = false;
                }
                else
                {
                    miFftSmooth.Text = "smooth";
                    fftRenderer.MedianSmoothing = true;
                }
            }
        }
        /// <summary>
        /// Toggles the FFT axis between logarithmic and linear, then relabels the frequency ticks
        /// because SetFFTScale formats them differently per mode.
        /// </summary>
        private void fftLogarithmic(object sender, System.EventArgs e)
        {
            if (fftRenderer != null)
            {
                if (fftRenderer.Logarithmic)
                {
                    miLogarithmic.Text = "logarithmic";
                    fftRenderer.Logarithmic = false;
                }
                else
                {
                    miLogarithmic.Text = "linear";
                    fftRenderer.Logarithmic = true;
                }
                // Relabels from the pipeline's full frequency, not from the drag-compressed value
                // computed in fftScaleChange.
                SetFFTScale(audioPipeline.Frequency);
            }
        }
        /// <summary>
        /// Same toggle for the RTA renderer; no tick relabelling happens here.
        /// </summary>
        private void rtaLogarithmic(object sender, System.EventArgs e)
        {
            if (rtaRenderer != null)
            {
                if (rtaRenderer.Logarithmic)
                {
                    miRtaLogarithmic.Text = "logarithmic";
                    rtaRenderer.Logarithmic = false;
                }
                else
                {
                    miRtaLogarithmic.Text = "linear";
                    rtaRenderer.Logarithmic = true;
                }
            }
        }
        /// <summary>
        /// Each Set*Menu clears the shared MenuItems list and re-adds items, so only the current
        /// pivot's items are visible. Called from the pivot LoadingPivotItem handler.
        /// </summary>
        private void SetFFTMenu()
        {
            IList items = ApplicationBar.MenuItems;
            items.Clear();
            items.Add(miOptions);
            items.Add(miLogarithmic);
            items.Add(miAbout);
        }
        private void SetRTAMenu()
        {
            IList items = ApplicationBar.MenuItems;
            items.Clear();
            items.Add(miOptions);
            items.Add(miRtaLogarithmic);
            items.Add(miRtaSmooth);
            items.Add(miAbout);
        }
        private void SetSPLMenu()
        {
            IList items = ApplicationBar.MenuItems;
            items.Clear();
            items.Add(miOptions);
            items.Add(miAbout);
        }
        private void SetWaveMenu()
        {
            IList items = ApplicationBar.MenuItems;
            items.Clear();
            items.Add(miOptions);
            items.Add(miAbout);
        }

        /// <summary>
        /// Subscribed to MeterCalc.ValueReady. Picks the value array for the current meter mode,
        /// converts it to pixel heights for the meter panel, and tracks the highest value among the
        /// bars for the peak readout.
        /// </summary>
        private void setSPLValue(object sender, EventArgs e)
        {
            // fill the meter bars
            double[] transposed = null;
            double[] values = null;

            double redpart = 0.0;
            // Starts at -96 dB so any real reading replaces it; the loop reads values[i] for all
            // 22 bars, so the array must hold at least that many entries.
            double peak = -96.0;

            switch (MeterCalc.GetMeterMode())
            {
                case MeterType.SPL:
                    values = MeterCalc.SPL;
                    break;
                case MeterType.Peak:
                    values = MeterCalc.Peak;
                    break;
                case MeterType.RMS:
                    values = MeterCalc.RMS;
                    break;
            }
            // Transpose maps dB values to heights against the panel's current ActualHeight, so a
            // resized panel rescales on the next update.
            transposed = MeterCalc.Transpose(MeterCalc.GetMeterMode(), values, meterBars.ActualHeight);
            
            for (int i = 0; i < meterRects.Length; i++)
            {
                redpart = transposed[i];
                // Bars are held at a minimum height of 4 pixels so an empty or silent channel
                // still shows a visible stub.
                if (redpart < 4) redpart = 4;
                meterRects[i].Height = redpart;
                if (values[i] > peak) peak = values[i];
            }
            // update current and peak levels
            CurrentMeter.Text = string.Format("{0:0} dB", values[0]);
            PeakMeter.Text = string.Format("{0:0} dB", peak);
            
        }
        #region misc methods

        /// <summary>
        /// Rebuilds the pipeline from stored settings. It clears both processor lists and then adds
        /// processors in a fixed order: noise gate, then normalization, then median filter, so the
        /// order of samples through them follows the order of these checks.
        /// </summary>
        private void ReconfigurePipeline()
        {
            // Remove them all
            RuntimeValues.Normalizer = null;
            audioPipeline.ClearSignalProcessors(true);
            audioPipeline.ClearSignalProcessors(false);

            if (Settings.GetBool("noisegate"))
            {
                audioPipeline.AddSignalProcessor(new Noisegate(64), false, false);
            }

            if (Settings.GetInt("normalization") == 1)
            {
                RuntimeValues.Normalizer = new Normalization();
                audioPipeline.AddSignalProcessor(RuntimeValues.Normalizer, false, false);
            }

            if (Settings.GetInt("median") == 1)
            {
                audioPipeline.AddSignalProcessor(new MedianFilter(), false, false);
            }

            // Integer settings are cast straight to enums, so stored numbers must match the enum
            // values (for example "weighting" defaults to 2 in the constructor).
            ProperSPLMeter.Current.Filter = (WeightingFilter)Settings.GetInt("weighting");
            // Renderer properties are applied here, so this method must run after the FFT and RTA
            // renderers exist; the constructor calls it only after creating them.
            fftRenderer.StretchingMode = (StretchingMode)Settings.GetInt("stretching");
            fftRenderer.FFTSmoothing = Settings.GetBool("fftsmoothing");
            fftRenderer.Logarithmic = Settings.GetBool("fftlog");
            rtaRenderer.FFTSmoothing = Settings.GetBool("fftsmoothing");
            rtaRenderer.Logarithmic = Settings.GetBool("rtalog");
            rtaRenderer.MedianSmoothing = Settings.GetBool("rtasmooth");
        }

        /// <summary>
        /// Resizes meter bars between two layouts: vert=true widens heights by a factor of about
        /// 1.667 and uses 26/8-pixel widths, vert=false divides by the same factor and uses
        /// 40/10-pixel widths. For example a 60-pixel bar becomes 100 in vert mode and back to 60
        /// otherwise.
        /// </summary>
        private void UpdateMeterBars(bool vert)
        {
            for (int i = 0; i < meterRects.Length; i++)
            {
                Rectangle current = meterRects[i];
                if (vert)
                {
                    current.Width = i == 0 ? 26 : 8;
                    current.Height = current.Height * 1.666666666;
                    current.Margin = new Thickness(0, 0, i == 0 ? 8 : 5, 0);
                }
                else
                {
                    current.Width = i == 0 ? 40 : 10;
                    current.Height = current.Height / 1.666666666;
                    current.Margin = new Thickness(0, 0, i == 0 ? 10 : 7, 0);
                }

                // Keeps the same 4-pixel minimum used by the meter update callbacks.
                if (current.Height < 4) current.Height = 4;
            }
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Order matters here: settings are read before menu items and defaults; the pipeline is
        /// created before Processor.Initialize; renderers and jobs are registered before
        /// ReconfigurePipeline applies settings to them; MeterCalc is initialised before the meter
        /// labels are set.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            Settings.Read();
            System.Threading.Thread.Sleep(1000);    // give compositor some time to kick in

            // menu item containers
            SetupMenuItems();

            LookupTables.Initialize();
            // Initialises the FFT class that later exposes note, oct and fund for
            // NoteEvaluationDone.
            FFT.Initialize(4);

            // XNA's microphone raises BufferReady only while the framework dispatcher is pumped.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(33);
            dispatcherTimer.Tick += (sender, e) => Microsoft.Xna.Framework.FrameworkDispatcher.Update();
            dispatcherTimer.Start();

            // Shows the warning popup on first run or after an internal version bump; the
            // application bar stays hidden until warningAcknowledged runs.
            if(Settings.Get("warningshowed")!="yes"|| Settings.GetInt("internalversion")<internalVersion)
            {
                ApplicationBar.IsVisible = false;
                warningPopup.Visibility = Visibility.Visible;

                // these settings are to recover from audiotools v1.0
                Settings.Set("internalversion", internalVersion.ToString());
                Settings.Set("normalization", "1");
                Settings.Set("fftsmoothing", "1");
                Settings.Set("weighting", "2");
                Settings.Set("stretching", "1");
                Settings.Set("windowfunction", "2");
                Settings.Set("waverendermode", "1");
            }
            else
            {
                 // When no warning is needed the popup is taken out of the visual tree entirely
                 // rather than just hidden.
                 LayoutRoot.Children.Remove(warningPopup);
            }

            audioPipeline = new Pipeline(16000,100);
            Processor.Initialize(Dispatcher, audioPipeline);

            // Displayed bitmap sizes match their renderers (360x512 here), because the render
            // callbacks copy the rendered pixel arrays into these bitmaps element by element.
            fftBitmap = new WriteableBitmap(360, 512);
            fftRenderer = new FFTRenderer(360, 512, 512);
            fftBitmapContainer.Source = fftBitmap;

            fftRendering = new RenderingJob(fftRenderer, FFTRenderDone);
            Processor.AddRenderingJob(fftRendering);

            rtaBitmap = new WriteableBitmap(360, 440);
            rtaRenderer = new RTARenderer(360, 440, 512);
            rtaBitmapContainer.Source = rtaBitmap;
            rtaRendering = new RenderingJob(rtaRenderer, RTARenderDone);
            Processor.AddRenderingJob(rtaRendering);

            waveRenderer = new WaveRenderer(456, 480);
            waveRendering = new RenderingJob(waveRenderer, WaveRenderDone);
            // The wave job runs with InBackground false, unlike the meter job, which is explicitly
            // set to background.
            waveRendering.InBackground = false;
            Processor.AddRenderingJob(waveRendering);

            meterEvaluation = new EvaluationJob(new MeterCalcEvaluator(), MeterEvaluationDone);
            // Unprocessed is set on both evaluators, so they work on the signal independently of
            // the noise gate, normalization and median filter added by ReconfigurePipeline.
            meterEvaluation.Unprocessed = true;
            meterEvaluation.InBackground = true;
            Processor.AddEvaluationJob(meterEvaluation);

            noteEvaluation = new EvaluationJob(new NoteDetectionEvaluator(), NoteEvaluationDone);
            noteEvaluation.Unprocessed = true;            
            Processor.AddEvaluationJob(noteEvaluation);
     
            ReconfigurePipeline();

            // Labels the frequency axis once at start-up, after ReconfigurePipeline has applied
            // the stored logarithmic setting.
            SetFFTScale(audioPipeline.Frequency);

            refreshcounter = 0;

            wasProcessing = false;

            Loaded += scavengeResources;

            // When a pivot item loads, its menu is installed and only its rendering job is marked
            // visible; the note detector is visible on both the FFT and RTA pages.
            pivotControl.LoadingPivotItem += new EventHandler<PivotItemEventArgs>((object sender, PivotItemEventArgs e) => 
            {
                if (e.Item == pivotFFT)
                {
                    SetFFTMenu();
                    fftBitmapContainer.Visibility = Visibility.Visible;
                    fftRendering.Visible = true;
                    rtaRendering.Visible = false;
                    waveRendering.Visible = false;
                    noteEvaluation.Visible = true;
                }
                else if (e.Item == pivotWave)
                {
                    SetWaveMenu();
                    rtaRendering.Visible = false;
                    fftRendering.Visible = false;
                    waveRendering.Visible = true;
                }
                else if (e.Item == pivotSPL)
                {
                    SetSPLMenu();
                    meterEvaluation.Visible = true;
                    rtaRendering.Visible = false;
                    fftRendering.Visible = false;
                    waveRendering.Visible = false;
                }
                else if (e.Item == pivotRTA)
                {
                    SetRTAMenu();
                    rtaBitmapContainer.Visibility = Visibility.Visible;
                    rtaRendering.Visible = true;
                    fftRendering.Visible = false;
                    waveRendering.Visible = false;
                    noteEvaluation.Visible = true;
                }
            });

            // Mirror of the loading handler: hides the leaving page's jobs and collapses its
            // bitmap container so hidden views stop being updated.
            pivotControl.UnloadingPivotItem += new EventHandler<PivotItemEventArgs>((object sender, PivotItemEventArgs e) =>
            {
                if (e.Item == pivotFFT)
                {
                   fftRendering.Visible = false;
                   noteEvaluation.Visible = false;
                   fftBitmapContainer.Visibility = Visibility.Collapsed;
                }
                else if (e.Item == pivotWave)
                {
                    waveRendering.Visible = false;
                }
                else if (e.Item == pivotSPL)
                {
                    meterEvaluation.Visible = false;
                }
                else if (e.Item == pivotRTA)
                {
                    rtaRendering.Visible = false;
                    noteEvaluation.Visible = false;
                    rtaBitmapContainer.Visibility = Visibility.Collapsed;
                }
            });

            Windowing.Initialize();
            // One bitmap of the current window function, drawn in the phone accent colour, is
            // shared by the FFT and RTA pages.
            WriteableBitmap window = Windowing.FunctionGraph(ColorToInt((Color)Application.Current.Resources["PhoneAccentColor"]));
            this.WindowGraph.Source = window;
            this.RtaWindowGraph.Source = window;
            WindowMode.Text = Windowing.GetFunctionName();
            RtaWindowMode.Text = Windowing.GetFunctionName();
            
            MeterCalc.Initialize(480);
            // MeterCalc raises ValueReady into setSPLValue, alongside the meterEvaluation job that
            // updates the same bars through MeterEvaluationDone.
            MeterCalc.ValueReady += setSPLValue;

            // this is only created once
            SplAvg = new Rectangle();
            SplAvg.IsHitTestVisible = false;
            SplAvg.Width = 8;
            SplAvg.Height = 4;
            SplAvg.Fill = (Brush)Application.Current.Resources["PhoneAccentBrush"];
            SplAvg.Margin = new Thickness(0, 0, 5, 0);
            SplAvg.VerticalAlignment = VerticalAlignment.Bottom;
            SplAvg.Visibility = Visibility.Collapsed;
            // Added before the column bars, so it is the first child of meterBars.
            meterBars.Children.Add(SplAvg);


            // column meter bar to set up
            meterRects = new Rectangle[22];
            for (int i = 0; i < meterRects.Length; i++)
            {
                Rectangle current = new Rectangle();
                current.IsHitTestVisible = false;
                current.Width = (i == 0) ? 26 : 8;
                current.Height = 4;
                // Only the first bar uses the accent brush; the other 21 use the inactive brush.
                current.Fill = (Brush)Application.Current.Resources[i == 0 ? "PhoneAccentBrush" : "PhoneInactiveBrush"];
                current.Margin = new Thickness(0, 0, i == 0 ? 8 : 5, 0);
                current.VerticalAlignment = VerticalAlignment.Bottom;
                meterRects[i] = current;
                meterBars.Children.Add(current);
            }

            // Fills the scale labels for the current meter mode and shows or hides the SPL-only
            // controls.
            setMeterLabels();
        }

        private void scavengeResources(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Buttons/Menu Level Controls

        /// <summary>
        /// Resumes processing whenever the application is activated, independent of wasProcessing.
        /// </summary>
        private void applicationActivated(object sender, ActivatedEventArgs e)
        {
            Processor.Start();
        }

        private void applicationDeactivated(object sender, DeactivatedEventArgs e)
        {
            Processor.Stop();
        }

        /// <summary>
        /// Start/stop button: flips wasProcessing, starts or stops Processor and swaps the icon and
        /// caption to show the next action.
        /// </summary>
        private void controlActivity(object sender, System.EventArgs e)
        {
            activityButton = sender as ApplicationBarIconButton;
            if (wasProcessing)
            {
                wasProcessing = false;
                Processor.Stop();
                activityButton.IconUri = new Uri("/Images/play_light.png", UriKind.Relative);
                activityButton.Text = "start";
            }
            else
            {
                wasProcessing = true;
                Processor.Start();
                activityButton.IconUri = new Uri("/Images/pause_light.png", UriKind.Relative);
                activityButton.Text = "stop";
            }
        }

        #endregion

        #region Mode controls

        /// <summary>
        /// DateTime.MinValue means no tap is pending.
        /// </summary>
        private DateTime tapTime = DateTime.MinValue;

        private void StartTap()
        {
            tapTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns true only if the release comes less than 100 ms after StartTap. The pending time
        /// is cleared, so a second EndTap without a new StartTap returns false.
        /// </summary>
        private bool EndTap()
        {
            if (tapTime == DateTime.MinValue) return false;

            TimeSpan deltaTime = new TimeSpan(DateTime.UtcNow.Ticks - tapTime.Ticks);
            tapTime = DateTime.MinValue;

            return (deltaTime.TotalMilliseconds < 100);
        }

        private void startTapping(object sender, MouseButtonEventArgs e)
        {
            StartTap();
        }

        /// <summary>
        /// A quick tap on the wave view advances the wave render mode; longer presses do nothing.
        /// </summary>
        private void setWaveType(object sender, MouseButtonEventArgs e)
        {
            // just a tap - next wave render mode
            if (EndTap())
            {
                waveRenderer.NextRenderMode();
            }
        }

        /// <summary>
        /// Labels the meter scale for the current mode. Example for the mixed branch: top 20,
        /// bottom -60 gives an interval of 80 and labels 0, -20 and -40. Otherwise labels are
        /// quarters of the bottom value, e.g. bottom -96 gives -24, -48 and -72.
        /// </summary>
        private void setMeterLabels()
        {
            MeterType mode=MeterCalc.GetMeterMode();
            double top = MeterCalc.GetDBs(mode, MeterLabels.Top);
            double bottom = MeterCalc.GetDBs(mode, MeterLabels.Bottom);
            metersLabel5.Text = string.Format("{0:0} dB", top);
            metersLabel1.Text = string.Format("{0:0} dB", bottom);
            double interval;
            if (top > 0) // mixed scale
            {
                interval = top - bottom;
                metersLabel4.Text = string.Format("{0:0} dB", top - interval / 4.0);
                metersLabel3.Text = string.Format("{0:0} dB", top - interval * 2.0 / 4.0);
                metersLabel2.Text = string.Format("{0:0} dB", top - interval * 3.0 / 4.0);
            }
            else
            {
                metersLabel4.Text = string.Format("{0:0} dB", bottom / 4.0);
                metersLabel3.Text = string.Format("{0:0} dB", bottom * 2.0 / 4.0);
                metersLabel2.Text = string.Format("{0:0} dB", bottom * 3.0 / 4.0);
            }

            int cal=Settings.GetInt("splcalibration");
            // Non-negative values get an explicit plus sign, so 0 shows as "+0 dB".
            CalibrationValue.Text = string.Format(cal >= 0 ? "+{0} dB" : "{0} dB", cal);
            MeterMode.Text= MeterCalc.GetLabels(mode, MeterLabels.Description);

            // Average bar, calibration display and microphone calibration controls appear only in
            // SPL mode.
            SplAvg.Visibility = mode == MeterType.SPL ? Visibility.Visible : Visibility.Collapsed;
            CalibrationCanvas.Visibility = mode == MeterType.SPL ? Visibility.Visible : Visibility.Collapsed;
            MikeCalibration.Visibility = mode == MeterType.SPL ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Spectrum analyser controls

        /// <summary>
        /// Labels eight frequency ticks up to half the given sample rate. Example linear case:
        /// 16000 gives 8 kHz at the top and 7.0, 6.0 down to 1.0 kHz below. In logarithmic mode
        /// each tick is looked up in FrequencyLog8KHz at index freq*k/8, so the table must cover
        /// freq*7/8 entries.
        /// </summary>
        private void SetFFTScale(double _freq)
        {
            double freq = _freq / 2.0;
            
            if (fftRenderer != null && fftRenderer.Logarithmic)
            {
                FreqTick8.Text = string.Format("{0:0} khz", freq / 1000);
                FreqTick7.Text = string.Format("{0:0.00} khz", LookupTables.FrequencyLog8KHz[(int)(freq * 7.0 / 8.0)] / 1000.0);
                FreqTick6.Text = string.Format("{0:0.00} khz", LookupTables.FrequencyLog8KHz[(int)(freq * 6.0 / 8.0)] / 1000.0);
                FreqTick5.Text = string.Format("{0:0.00} khz", LookupTables.FrequencyLog8KHz[(int)(freq * 5.0 / 8.0)] / 1000.0);
                FreqTick4.Text = string.Format("{0:0.00} khz", LookupTables.FrequencyLog8KHz[(int)(freq * 4.0 / 8.0)] / 1000.0);
                FreqTick3.Text = string.Format("{0:0.00} khz", LookupTables.FrequencyLog8KHz[(int)(freq * 3.0 / 8.0)] / 1000.0);
                FreqTick2.Text = string.Format("{0:0.00} khz", LookupTables.FrequencyLog8KHz[(int)(freq * 2.0 / 8.0)] / 1000.0);
                FreqTick1.Text = string.Format("{0:0.00} khz", LookupTables.FrequencyLog8KHz[(int)(freq / 8.0)] / 1000.0);
            }
            else
            {
                freq /= 1000.0;
                FreqTick8.Text = string.Format("{0:0} khz", freq);
                FreqTick7.Text = string.Format("{0:0.0} khz", freq * 7.0 / 8.0);
                FreqTick6.Text = string.Format("{0:0.0} khz", freq * 6.0 / 8.0);
                FreqTick5.Text = string.Format("{0:0.0} khz", freq * 5.0 / 8.0);
                FreqTick4.Text = string.Format("{0:0.0} khz", freq * 4.0 / 8.0);
                FreqTick3.Text = string.Format("{0:0.0} khz", freq * 3.0 / 8.0);
                FreqTick2.Text = string.Format("{0:0.0} khz", freq * 2.0 / 8.0);
                FreqTick1.Text = string.Format("{0:0.0} khz", freq / 8.0);
            }           
        }

        /// <summary>
        /// Finger released on the meter: ends the gesture and persists the scale only if a drag
        /// actually changed it.
        /// </summary>
        private void setMeterType(object sender, MouseButtonEventArgs e)
        {
            startMeterRegistering = false;
            if (startMeterScaling)
            {
                startMeterScaling = false;

                MeterCalc.SaveScales();
            }
        }

        /// <summary>
        /// Press on the meter starts a possible tap and records the start point for the drag
        /// threshold in meterScaleChange.
        /// </summary>
        private void setMeterScale(object sender, MouseButtonEventArgs e)
        {
            StartTap();
            if (!startMeterRegistering)
            {
                startMeterRegistering = true;
                this.cursor = e.GetPosition(null);
            }
        }

        private bool startMeterRegistering = false;
        private bool startMeterScaling = false;
        private double currentComp = 0;
        private Point cursor = new Point();

        /// <summary>
        /// Drag handling: after the finger moves more than 64 pixels vertically, scaling begins
        /// from the current compression. From then on compression is that base plus one step per 16
        /// pixels of offset from the press point, e.g. a 100-pixel drag adds 6.
        /// </summary>
        private void meterScaleChange(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(null);
            double yPan = point.Y - cursor.Y;

            if (startMeterScaling)
            {
                // yPan is measured from the original press point, not the last move, so the result
                // does not accumulate across move events.
                MeterCalc.CompressScale(MeterCalc.GetMeterMode(), (int)(yPan / 16.0) + currentComp);
                setMeterLabels();
            }
            else if (startMeterRegistering)
            {
                if (Math.Abs(yPan) > 64)
                {
                    startMeterScaling = true;
                    currentComp = MeterCalc.GetCompression(MeterCalc.GetMeterMode());
                }
            }
        }

        /// <summary>
        /// Leaving the meter area mid-drag ends scaling and saves, the same as a release.
        /// </summary>
        private void meterMouseLeft(object sender, MouseEventArgs e)
        {
            if (startMeterScaling)
            {
                startMeterRegistering = false;
                startMeterScaling = false;

                MeterCalc.SaveScales();
            }
        }
        #endregion

        #region fft and rta analyser controls

        #region menu controls
        private void showSettings(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Options.xaml", UriKind.Relative));
        }
        #endregion

        #region fft layout controls

        private bool startFftRegistering = false;
        private bool startFftScaling = false;
        private Point fftcursor = new Point();

        /// <summary>
        /// Press on the spectrum: starts tap timing and records the drag origin once per gesture.
        /// </summary>
        private void fftMouseDown(object sender, MouseButtonEventArgs e)
        {
            StartTap();
            if (!startFftRegistering)
            {
                startFftRegistering = true;
                fftcursor = e.GetPosition(null);
            }
        }

        /// <summary>
        /// Release ends any drag; a quick tap on fftGrid itself toggles the renderer's sliding
        /// display.
        /// </summary>
        private void fftMouseUp(object sender, MouseButtonEventArgs e)
        {
            startFftRegistering = false;
            if (startFftScaling)
            {
                startFftScaling = false;
            }

            // just a tap - toggle sliding mode
            if (EndTap() && sender == fftGrid)
            {
                fftRenderer.Sliding = !fftRenderer.Sliding;
            }
        }
        /// <summary>
        /// Zoom divisor for the frequency axis labels, kept between 1 and 4; 1 shows the full
        /// range.
        /// </summary>
        private double fftComp = 1;
        /// <summary>
        /// While scaling, every move event subtracts the full offset from the press point divided
        /// by 4096, so holding a displaced finger keeps zooming. For example a 200-pixel downward
        /// drag lowers fftComp by about 0.049 per event until it stops at 1.
        /// </summary>
        private void fftScaleChange(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(null);
            double yPan = point.Y - fftcursor.Y;

            if (startFftScaling)
            {
                fftComp -= yPan / 4096;
                if (fftComp < 1.0) fftComp = 1.0;
                else if (fftComp > 4.0) fftComp = 4.0;

                // A divisor of 2 on a 16000 Hz pipeline labels the top tick 4 kHz.
                SetFFTScale(audioPipeline.Frequency / fftComp);
                return;
            }

            if (startFftRegistering)
            {
                if (Math.Abs(yPan) > 112) // ca 3 mm
                {
                    startFftScaling = true;
                }
            }
        }

        private void fftMouseLeft(object sender, MouseEventArgs e)
        {
            if (startFftScaling)
            {
                startFftRegistering = false;
                startFftScaling = false;
            }
        }
        #endregion

        private void preprocessorOptions(object sender, RoutedEventArgs e)
        {
        }

    /// <summary>
    /// Removes the first-run popup and restores the application bar hidden by the constructor; the
    /// stored flag keeps the popup from showing on later starts.
    /// </summary>
    private void warningAcknowledged(object sender, RoutedEventArgs e)
        {
            Settings.Set("warningshowed", "yes");
            LayoutRoot.Children.Remove(warningPopup);
            ApplicationBar.IsVisible = true;
        }

        #endregion

        #region FFT rendering and background evaluation

        private WriteableBitmap fftBitmap;
        private WriteableBitmap rtaBitmap;
        private WriteableBitmap waveBitmap;

        /// <summary>
        /// Runs after the FFT job renders. Creates the display bitmap if needed, copies the
        /// rendered pixels in and invalidates it so it is redrawn. Array.Copy requires the rendered
        /// array to be no longer than the bitmap's pixel array.
        /// </summary>
        private void FFTRenderDone(object sender, RenderingDoneEventArgs e)
        {
            if (fftBitmap == null)
            {
                fftBitmap = new WriteableBitmap(360, 512);
                fftBitmapContainer.Source = fftBitmap;
            }

            // copy data from rendered bitmap into the one being displayed
            Array.Copy(e.Bitmap, fftBitmap.Pixels, e.Bitmap.Length);
            fftBitmap.Invalidate();
        }

        /// <summary>
        /// Same as FFTRenderDone for the 360x440 RTA bitmap.
        /// </summary>
        private void RTARenderDone(object sender, RenderingDoneEventArgs e)
        {
            if (rtaBitmap == null)
            {
                rtaBitmap = new WriteableBitmap(360, 440);
                rtaBitmapContainer.Source = rtaBitmap;
            }

            // copy data from rendered bitmap into the one being displayed
            Array.Copy(e.Bitmap, rtaBitmap.Pixels, e.Bitmap.Length);
            rtaBitmap.Invalidate();
        }

        /// <summary>
        /// The wave bitmap is created lazily here on the first render, since the constructor does
        /// not create it.
        /// </summary>
        private void WaveRenderDone(object sender, RenderingDoneEventArgs e)
        {
            if (waveBitmap == null)
            {
                waveBitmap = new WriteableBitmap(456, 480);
                waveBitmapContainer.Source = waveBitmap;
            }

            // copy data from rendered bitmap into the one being displayed
            Array.Copy(e.Bitmap, waveBitmap.Pixels, e.Bitmap.Length);
            waveBitmap.Invalidate();
        }

        /// <summary>
        /// Evaluation callback for the meter job: chooses SPL, Peak or RMS values by mode, converts
        /// them to bar heights with a 4-pixel minimum and shows the first value as current and the
        /// highest as peak.
        /// </summary>
        private void MeterEvaluationDone(object sender, EvaluationDoneEventArgs e)
        {
            // fill the meter bars
            double[] transposed = null;
            double[] values=null;

            double redpart = 0.0;
            double peak = -96.0;

            MeterType mode = MeterCalc.GetMeterMode();
            switch (mode)
            {
                case MeterType.SPL:
                    values = MeterCalc.SPL;
                    break;
                case MeterType.Peak:
                    values = MeterCalc.Peak;
                    break;
                case MeterType.RMS:
                    values = MeterCalc.RMS;
                    break;
            }

            transposed = MeterCalc.Transpose(MeterCalc.GetMeterMode(), values,meterBars.ActualHeight);
            
            for (int i = 0; i < meterRects.Length; i++)
            {
                redpart = transposed[i];
                if (redpart < 4) redpart = 4;
                meterRects[i].Height = redpart;
                if (values[i] > peak) peak = values[i];

            }

            // deal with average spl bar
            if (mode == MeterType.SPL)
            {
                redpart = MeterCalc.TransposedAvgSPL;
                if (redpart < 4) redpart = 4;
                SplAvg.Height = redpart;
            }

            // update current and peak levels
            CurrentMeter.Text = string.Format("{0:0} dB", values[0]);
            PeakMeter.Text = string.Format("{0:0} dB", peak);
        }

        /// <summary>
        /// Shows the detected note and fundamental on both the FFT and RTA pages and moves the
        /// fundamental marker. Linear example: fund 2000 Hz gives loc = 2000/8000*440 = 110, so the
        /// marker top is 438 - 110 = 328.
        /// </summary>
        private void NoteEvaluationDone(object sender, EvaluationDoneEventArgs e)
        {
            PitchDetection.Text = string.Format("{0}{1}", notes[FFT.note], FFT.oct);
            RtaPitchDetection.Text = string.Format("{0}{1}", notes[FFT.note], FFT.oct);
            FundamentalFrequency.Text = string.Format("{0:0} hz", FFT.fund);
            RtaFundamentalFrequency.Text = string.Format("{0:0} hz", FFT.fund);
            double loc = (FFT.fund / 8000.0) * 440.0;
            // The logarithmic choice follows the FFT renderer's setting even when the RTA page is
            // showing.
            if (fftRenderer.Logarithmic) 
            {
                // The inverse table is indexed by the truncated fundamental in hertz, so it must
                // have an entry for every frequency FFT.fund can reach.
                double f8k= LookupTables.InvFrequencyLog8KHz[(int)FFT.fund];
                loc = (f8k / 8000.0) * 440.0;
            }
            
            Canvas.SetTop(FundamentalFreq, 438.0 - loc);
        }
        #endregion

        /// <summary>
        /// Steps the selected page's mode backwards: window function on FFT/RTA, meter mode on SPL,
        /// render mode on wave.
        /// </summary>
        private void PreviousMode_Click(object sender, EventArgs e)
        {
            PivotItem mode = pivotControl.SelectedItem as PivotItem;
            if (mode == null) return;

            if (mode == pivotFFT || mode== pivotRTA)
            {
                Windowing.PreviousFunction();
                WriteableBitmap window = Windowing.FunctionGraph(ColorToInt((Color)Application.Current.Resources["PhoneAccentColor"]));
                string text = Windowing.GetFunctionName();
                this.WindowGraph.Source = window;
                WindowMode.Text = text;
                this.RtaWindowGraph.Source = window;
                RtaWindowMode.Text = text;

            }
            else if (mode == pivotSPL)
            {
                MeterCalc.PreviousMeterMode();
                setMeterLabels();
            }
            else if (mode == pivotWave)
            {
                waveRenderer.PreviousRenderMode();
            }
        }

        /// <summary>
        /// Forward counterpart of PreviousMode_Click with the same per-page choices.
        /// </summary>
        private void NextMode_Click(object sender, EventArgs e)
        {
            PivotItem mode = pivotControl.SelectedItem as PivotItem;
            if (mode == null) return;

            if (mode == pivotFFT || mode == pivotRTA) 
            {
                Windowing.NextFunction();
                WriteableBitmap window = Windowing.FunctionGraph(ColorToInt((Color)Application.Current.Resources["PhoneAccentColor"]));
                string text = Windowing.GetFunctionName();
                this.WindowGraph.Source = window;
                WindowMode.Text = text;
                this.RtaWindowGraph.Source = window;
                RtaWindowMode.Text = text;

            }
            else if (mode == pivotSPL)
            {
                MeterCalc.NextMeterMode();
                setMeterLabels();
            }
            else if (mode == pivotWave)
            {
                waveRenderer.NextRenderMode();
            }
        }

        /// <summary>
        /// Packs a colour into one ARGB integer, alpha in the top byte, as WriteableBitmap pixels
        /// are stored; any alpha of 128 or more makes the result negative.
        /// </summary>
        private int ColorToInt(Color color)
        {
            return color.A << 24 | color.R << 16 | color.G << 8 | color.B;
        }

        /// <summary>
        /// Raises the SPL calibration by 1 dB up to +30, showing, storing and applying it to the
        /// meter; from 30 it stays 30.
        /// </summary>
        private void CalibrationUp_Click(object sender, RoutedEventArgs e)
        {
            int cal = Settings.GetInt("splcalibration");

            cal++;
            if (cal > 30) cal = 30;
            CalibrationValue.Text = string.Format(cal >= 0 ? "+{0} dB" : "{0} dB", cal);
            Settings.Set("splcalibration", cal.ToString());
            ProperSPLMeter.Current.Calibration = cal;
        }

        /// <summary>
        /// Lowers the calibration by 1 dB down to -30 with the same display, storage and meter
        /// update.
        /// </summary>
        private void CalibrationDown_Click(object sender, RoutedEventArgs e)
        {
            int cal = Settings.GetInt("splcalibration");

            cal--;
            if (cal < -30) cal = -30;
            CalibrationValue.Text = string.Format(cal >= 0 ? "+{0} dB" : "{0} dB", cal);
            Settings.Set("splcalibration", cal.ToString());
            ProperSPLMeter.Current.Calibration = cal;

        }

        #region Phone Page Events

        /// <summary>
        /// On returning from another page (such as Options) the pipeline is rebuilt from possibly
        /// changed settings, and capture resumes only if the user had it running.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Back)
            {
                ReconfigurePipeline();
                if (wasProcessing) Processor.Start();
             }
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Persists the display toggles that the menu items change, so SetupMenuItems and
        /// ReconfigurePipeline restore them, then pauses capture if it was running.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            Settings.Set("fftlog", fftRenderer.Logarithmic);
            Settings.Set("rtalog", rtaRenderer.Logarithmic);
            Settings.Set("rtasmooth", rtaRenderer.MedianSmoothing);
            if (wasProcessing) Processor.Stop();
            base.OnNavigatingFrom(e);
        }

        #endregion

    }
}

using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

namespace audiotools
{
    public partial class App : Application
    {
        /// <summary>
        /// The frame is not shown until its first navigation completes, so the splash screen stays
        /// visible while the app loads.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }
        public IdleDetectionMode idm;

        public App() {
            // This is hooked before InitializeComponent, so exceptions thrown while the XAML loads
            // also reach the handler.
            UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(Application_UnhandledException);
            InitializeComponent();
            InitializePhoneApplication();
        }

        /// <summary>
        /// Copies colours into the brushes that already exist instead of replacing them, so
        /// elements bound to those brushes pick up the new colour. Only keys that are a
        /// SolidColorBrush in both dictionaries are touched.
        /// </summary>
        internal void MergeCustomColors() {
            ResourceDictionary appres = new ResourceDictionary();
            string uri = string.Format("/{0};component/Theme/ThemeResources.xaml", "audiotools");
            ResourceDictionary rd = new ResourceDictionary { Source = new Uri(uri, UriKind.Relative) };
            appres.MergedDictionaries.Add(rd);

            ResourceDictionary target = Application.Current.Resources;
            foreach(System.Collections.DictionaryEntry r in appres.MergedDictionaries[0]) {
                SolidColorBrush scb = r.Value as SolidColorBrush;
                SolidColorBrush tcb = target[r.Key] as SolidColorBrush;
                if(tcb != null && scb != null) {
                    tcb.Color = scb.Color;
                }
            }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e) {
            // The same steps run on launch and on activation because only one of the two events
            // fires per start.
            Settings.Read();
            PhoneApplicationService pas = PhoneApplicationService.Current;
            if(pas != null) {
                // The current idle mode is saved in idm before idle detection is disabled.
                // Disabling it stops the phone from locking the screen while the app is in use.
                idm = pas.UserIdleDetectionMode;
                pas.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            } else {
                // Without a service, Enabled is the mode to restore later.
                idm = IdleDetectionMode.Enabled;
            }
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e) {
            Settings.Read();
            PhoneApplicationService pas = PhoneApplicationService.Current;
            if(pas != null) {
                idm = pas.UserIdleDetectionMode;
                pas.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            } else {
                idm = IdleDetectionMode.Enabled;
            }
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e) {
            // The same steps run on deactivation and on closing because only one of the two fires
            // when the app leaves.
            MeterCalc.SaveScales();
            Settings.Write();
            PhoneApplicationService pas = PhoneApplicationService.Current;
            if(pas != null) {
                // Restores the idle mode saved on launch or activation.
                pas.UserIdleDetectionMode = idm;
            }
            // Stop is called only after the processor has initialized.
            if(Processor.HasInitialized)
            {
                Processor.Stop();
            }
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e) {
            MeterCalc.SaveScales();
            Settings.Write();
            PhoneApplicationService pas = PhoneApplicationService.Current;
            if(pas != null) {
                pas.UserIdleDetectionMode = idm;
            }
            if(Processor.HasInitialized)
            {
                Processor.Stop();
            }
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e) {
            if(System.Diagnostics.Debugger.IsAttached) {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e) {
            if(System.Diagnostics.Debugger.IsAttached) {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication() {
            // The frame and its handlers must be created only once.
            if(phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // On the first navigation this handler sets RootVisual, then unhooks itself.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e) {
            // Set the root visual to allow the application to render
            if(RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}

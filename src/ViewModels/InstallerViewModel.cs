/*
 * Drives a WPF install wizard for a ClickOnce deployment. Assigning InstallerState both switches
 * the visible page and labels and runs that stage's work, and MoveNext advances the state in a
 * fixed order from Initial to Complete. An InPlaceHostingManager retrieves the manifest and
 * downloads the application asynchronously, and its completion handlers post MoveNext back to the
 * dispatcher. The promotional-code and requirements stages instead call MoveNext synchronously
 * from inside the setter. Manifest, requirement or download failures show a message and shut the
 * application down with exit code -1, while the normal end shuts down with 0.
 */
using BrandedSetup.Repository;
using System;
using System.ComponentModel;
using System.Deployment.Application;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TranslationByMarkupExtension;

namespace BrandedSetup.ViewModels
{
    public class InstallerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises only when something is subscribed; the name passed must match the property name
        /// exactly, or bound views ignore the change.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Marker with no members; Instance_LanguageChanged finds properties carrying it by
        /// reflection.
        /// </summary>
        public class Translation : Attribute
        { }

        private ExternalSettings RegistryCampaign;
        /// <summary>
        /// Writing these public fields directly skips PropertyChanged, so set the properties
        /// instead. Visibility's default value is Visible, so all of these start visible until the
        /// InstallerState setter collapses them.
        /// </summary>
        public Visibility _NextButtonVisibility;
        public Visibility _CancelButtonVisibility;
        public Visibility _Page1Visible;
        public Visibility _Page2Visible;
        public Visibility _Page3Visible;
        public Visibility _ProgressVisibility;
        private int _DownloadProgress;
        private string _DownloadProgressText;
        public bool _NextButtonEnabled = true;
        private InstallerStates _State = InstallerStates.Initial;
        /// <summary>
        /// Holds a translation key from NextButtonStates, not display text.
        /// </summary>
        private string _NextButtonText = NextButtonStates.Next;
        /// <summary>
        /// The stage labels start Hidden, which keeps their layout space. Nothing hides them again
        /// once shown, so page 2 builds up a checklist of completed stages.
        /// </summary>
        private Visibility _SetPromotionalCodesLblVisible = Visibility.Hidden;
        private Visibility _RetrieveManifestLblVisible = Visibility.Hidden;
        private Visibility _CheckRequirementsLblVisible = Visibility.Hidden;
        private Visibility _DownloadingLblVisible = Visibility.Hidden;
        private Visibility _CompleteLblVisible = Visibility.Hidden;

        /// <summary>
        /// Stays null if InitializeInstaller returns early.
        /// </summary>
        private InPlaceHostingManager host;
        /// <summary>
        /// Set from ShortcutAppId when a download succeeds; StartApplication passes it to the
        /// launched process.
        /// </summary>
        public string ApplicationPath;

        public InstallerViewModel()
        {
            this.RetrieveManifestLblVisible = Visibility.Hidden;
            this.CheckRequirementsLblVisible = Visibility.Hidden;
            this.DownloadingLblVisible = Visibility.Hidden;
            this.CompleteLblVisible = Visibility.Hidden;
            this.OnPropertyChanged("CheckRequirementsLblVisible");
            this.OnPropertyChanged("RetrieveManifestLblVisible");
            this.OnPropertyChanged("DownloadingLblVisible");
            this.OnPropertyChanged("CompleteLblVisible");
            // Runs the setter's Initial case, which collapses pages 2 and 3, shows page 1, hides
            // progress and enables Next.
            this.InstallerState = InstallerStates.Initial;
            InitializeInstaller();
            // The singleton's event keeps a reference to this view model for as long as the
            // subscription lasts.
            TranslationManager.Instance.LanguageChanged += Instance_LanguageChanged;
        }

        /// <summary>
        /// Collects the names of public properties marked with Translation, then raises
        /// PropertyChanged for each so bindings re-read them after a language switch.
        /// NextButtonText is currently the only marked property.
        /// </summary>
        private void Instance_LanguageChanged(object sender, EventArgs e)
        {
            foreach (var p in GetType().GetProperties().Where(a => Attribute.IsDefined(a, typeof(Translation))).Select(a => a.Name).ToArray())
            {
                OnPropertyChanged(p);
            }
        }

        public Visibility NextButtonVisibility
        {
            get { return _NextButtonVisibility; }
            set
            {
                _NextButtonVisibility = value;
                OnPropertyChanged("NextButtonVisibility");
            }
        }

        public Visibility CancelButtonVisibility
        {
            get { return _CancelButtonVisibility; }
            set
            {
                _CancelButtonVisibility = value;
                OnPropertyChanged("CancelButtonVisibility");
            }
        }

        public Visibility Page1Visible
        {
            get { return _Page1Visible; }
            set
            {
                _Page1Visible = value;
                OnPropertyChanged("Page1Visible");
            }
        }

        public Visibility Page2Visible
        {
            get { return _Page2Visible; }
            set
            {
                _Page2Visible = value;
                OnPropertyChanged("Page2Visible");
            }
        }

        public Visibility Page3Visible
        {
            get { return _Page3Visible; }
            set
            {
                _Page3Visible = value;
                OnPropertyChanged("Page3Visible");
            }
        }

        public Visibility ProgressVisibility
        {
            get { return _ProgressVisibility; }
            set
            {
                _ProgressVisibility = value;
                OnPropertyChanged("ProgressVisibility");
            }
        }

        public bool NextButtonEnabled
        {
            get { return _NextButtonEnabled; }
            set
            {
                _NextButtonEnabled = value;
                OnPropertyChanged("NextButtonEnabled");
            }
        }

        /// <summary>
        /// Marked with Translation, so it is re-announced on every language change even when its
        /// key is unchanged.
        /// </summary>
        [Translation]
        public string NextButtonText
        {
            get { return _NextButtonText; }
            set
            {
                _NextButtonText = value;
                OnPropertyChanged("NextButtonText");
            }
        }

        public Visibility SetPromotionalCodesLblVisible
        {
            get
            {
                return _SetPromotionalCodesLblVisible;
            }

            set
            {
                _SetPromotionalCodesLblVisible = value;
                OnPropertyChanged("SetPromotionalCodesLblVisible");
            }
        }

        public Visibility RetrieveManifestLblVisible
        {
            get
            {
                return _RetrieveManifestLblVisible;
            }

            set
            {
                _RetrieveManifestLblVisible = value;
                OnPropertyChanged("RetrieveManifestLblVisible");
            }
        }

        public Visibility CheckRequirementsLblVisible
        {
            get
            {
                return _CheckRequirementsLblVisible;
            }

            set
            {
                _CheckRequirementsLblVisible = value;
                OnPropertyChanged("CheckRequirementsLblVisible");
            }
        }

        public Visibility DownloadingLblVisible
        {
            get
            {
                return _DownloadingLblVisible;
            }

            set
            {
                _DownloadingLblVisible = value;
                OnPropertyChanged("DownloadingLblVisible");
            }
        }

        public Visibility CompleteLblVisible
        {
            get
            {
                return _CompleteLblVisible;
            }

            set
            {
                _CompleteLblVisible = value;
                OnPropertyChanged("CompleteLblVisible");
            }
        }

        /// <summary>
        /// Percentage taken from the host's progress events.
        /// </summary>
        public int DownloadProgress
        {
            get { return _DownloadProgress; }
            set
            {
                _DownloadProgress = value;
                OnPropertyChanged("DownloadProgress");
            }
        }

        public string DownloadProgressText
        {
            get { return _DownloadProgressText; }
            set
            {
                _DownloadProgressText = value;
                OnPropertyChanged("DownloadProgressText");
            }
        }

        /// <summary>
        /// Read only when MoveNext leaves the Complete state; when true, the application is
        /// launched before shutdown.
        /// </summary>
        public bool StartApp { get; set; }

        /// <summary>
        /// MoveNext maps each value to its successor by name, so reordering the enum does not
        /// change the flow. A new value needs a case both here in the setter and in MoveNext.
        /// </summary>
        public enum InstallerStates
        {
            Initial,
            Installing,
            SetPromotionalCodes,
            RetrievingManifest,
            CheckingRequirements,
            Downloading,
            DownloadComplete,
            Complete
        }

        /// <summary>
        /// Assigning this property performs the stage, not only its display. Example: setting
        /// SetPromotionalCodes saves the settings, then calls MoveNext, which sets
        /// RetrievingManifest, starts the manifest request and raises InstallerState. Control then
        /// returns to the outer setter, which raises InstallerState a second time; both
        /// notifications report RetrievingManifest.
        /// </summary>
        public InstallerStates InstallerState
        {
            get { return _State; }
            set
            {
                _State = value;
                Page1Visible = Visibility.Collapsed;
                Page2Visible = Visibility.Collapsed;
                Page3Visible = Visibility.Collapsed;
                // Each state starts from page 2 and 3 collapsed, Next disabled and showing the
                // Next key; the cases below override only what differs.
                NextButtonEnabled = false;
                NextButtonText = NextButtonStates.Next;
                switch (_State)
                {
                    case InstallerStates.Initial:
                        Page1Visible = Visibility.Visible;
                        ProgressVisibility = Visibility.Collapsed;
                        NextButtonEnabled = true;
                        break;
                    case InstallerStates.Installing:
                        Page2Visible = Visibility.Visible;
                        NextButtonEnabled = true;
                        NextButtonText = NextButtonStates.Install;
                        break;
                    case InstallerStates.SetPromotionalCodes:
                        Page2Visible = Visibility.Visible;
                        NextButtonEnabled = false;
                        SetPromotionalCodesLblVisible = Visibility.Visible;
                        // Flushes queued dispatcher work so the newly shown label renders before
                        // Sleep blocks the dispatcher thread for a second.
                        DoEvents();
                        Thread.Sleep(1000);

                        var externalSettings = DefaultExternalSettingsFactory.Create();
                        // The AppData provider is tried first and the registry provider only if it
                        // throws. If both throw, a warning is shown, but the wizard still
                        // advances, because MoveNext below runs either way.
                        try
                        {
                            var repository = new ExternalSettingsRepository(new AppDataValueProvider());
                            repository.Save(externalSettings);
                        }
                        catch (Exception exc)
                        {
                            Debugger.Log(1, "exc", exc.Message);
                            try
                            {
                                var repository = new ExternalSettingsRepository(new RegistryValueProvider());
                                repository.Save(externalSettings);
                            }
                            catch (Exception exc1)
                            {
                                Debugger.Log(1, "exc", exc1.Message);
                                MessageBox.Show(TranslationManager.Instance.Translate("Installer_Error_CouldNotSetCampaignDetails").ToString(),
                                  "Error",
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Warning,
                                  MessageBoxResult.OK);
                            }
                        }
                        MoveNext();
                        break;
                    case InstallerStates.RetrievingManifest:
                        Page2Visible = Visibility.Visible;
                        RetrieveManifestLblVisible = Visibility.Visible;
                        NextButtonEnabled = false;
                        DoEvents();
                        Thread.Sleep(1000);
                        // Only starts the request; the state stays at RetrievingManifest until
                        // Host_GetManifestCompleted posts MoveNext.
                        GetManifest();
                        break;
                    case InstallerStates.CheckingRequirements:
                        Page2Visible = Visibility.Visible;
                        CheckRequirementsLblVisible = Visibility.Visible;
                        NextButtonEnabled = false;
                        DoEvents();
                        // A failed check has already shut the wizard down with -1.
                        if (!CheckRequirements())
                            break;
                        // With the pause inside CheckRequirements, this stage holds the window for
                        // about two seconds before advancing.
                        Thread.Sleep(1000);
                        MoveNext();
                        break;
                    case InstallerStates.Downloading:
                        Page2Visible = Visibility.Visible;
                        NextButtonEnabled = false;
                        DownloadingLblVisible = Visibility.Visible;
                        ProgressVisibility = Visibility.Visible;
                        DoEvents();
                        Thread.Sleep(1000);
                        // Only starts the download; DownloadComplete is reached from
                        // Host_DownloadApplicationCompleted.
                        StartDownloading();
                        break;
                    // Does not advance by itself; the next MoveNext moves to Complete.
                    case InstallerStates.DownloadComplete:
                        Page2Visible = Visibility.Visible;
                        CompleteLblVisible = Visibility.Visible;
                        NextButtonText = NextButtonStates.Finish;
                        CancelButtonVisibility = Visibility.Collapsed;
                        NextButtonEnabled = true;
                        DoEvents();
                        break;
                    // The next MoveNext from here ends the program.
                    case InstallerStates.Complete:
                        Page3Visible = Visibility.Visible;
                        NextButtonText = NextButtonStates.Close;
                        CancelButtonVisibility = Visibility.Collapsed;
                        NextButtonEnabled = true;
                        break;
                }
                OnPropertyChanged("InstallerState");
            }
        }

        /// <summary>
        /// Invoke blocks until the empty delegate runs at Background priority, which is below
        /// rendering and input. Pending layout, render and input work is therefore processed first.
        /// Needs Application.Current to be set.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        /// <summary>
        /// Translation keys assigned to NextButtonText.
        /// </summary>
        public class NextButtonStates
        {

            public static readonly string Next = "Installer_NextButton_Next";
            public static readonly string Install = "Installer_NextButton_Install";
            public static readonly string Finish = "Installer_NextButton_Finish";
            public static readonly string Close = "Installer_NextButton_Close";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Because each case assigns InstallerState, this call does not return until that stage's
        /// synchronous work finishes. For SetPromotionalCodes, that work includes further nested
        /// MoveNext calls. The default branch is not reached with the current enum values.
        /// </summary>
        public void MoveNext()
        {
            switch (InstallerState)
            {
                case InstallerStates.Initial:
                    InstallerState = InstallerStates.Installing;
                    break;
                case InstallerStates.Installing:
                    InstallerState = InstallerStates.SetPromotionalCodes;
                    break;
                case InstallerStates.SetPromotionalCodes:
                    InstallerState = InstallerStates.RetrievingManifest;
                    break;
                case InstallerStates.RetrievingManifest:
                    InstallerState = InstallerStates.CheckingRequirements;
                    break;
                case InstallerStates.CheckingRequirements:
                    InstallerState = InstallerStates.Downloading;
                    break;
                case InstallerStates.Downloading:
                    InstallerState = InstallerStates.DownloadComplete;
                    break;
                case InstallerStates.DownloadComplete:
                    InstallerState = InstallerStates.Complete;
                    break;
                case InstallerStates.Complete:
                    if (StartApp)
                    {
                        StartApplication();
                    }
                    // Exit code 0 marks a normal finish; the failure paths use -1.
                    Application.Current.Shutdown(0);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// If the deployment URI does not parse, the method returns with host left null and no
        /// handlers attached. The false argument makes the host launch the application outside this
        /// process. Handlers are attached here, before any asynchronous call is started, so no
        /// completion event can be missed.
        /// </summary>
        private void InitializeInstaller()
        {
            Uri deploymentUri;

            if (!Uri.TryCreate("https://updates.example/Client.application", UriKind.Absolute, out deploymentUri))
                return;
            host = new InPlaceHostingManager(deploymentUri, false);
            host.GetManifestCompleted += new EventHandler<GetManifestCompletedEventArgs>(Host_GetManifestCompleted);
            host.DownloadApplicationCompleted += new EventHandler<DownloadApplicationCompletedEventArgs>(Host_DownloadApplicationCompleted);
            host.DownloadProgressChanged += new EventHandler<DownloadProgressChangedEventArgs>(Host_DownloadProgressChanged);
        }

        /// <summary>
        /// ProgressPercentage runs from 0 to 100; the text is the bare number, so 42 becomes "42",
        /// with no percent sign. DoEvents lets the bar repaint between events.
        /// </summary>
        private void Host_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgress = e.ProgressPercentage;
            DownloadProgressText = e.ProgressPercentage.ToString();
            DoEvents();
        }

        /// <summary>
        /// On success, MoveNext is posted with BeginInvoke rather than called directly, so the
        /// state change runs after this handler returns.
        /// </summary>
        private void Host_DownloadApplicationCompleted(object sender, DownloadApplicationCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                ApplicationPath = e.ShortcutAppId;
                Application.Current.Dispatcher.BeginInvoke(new Action(() => MoveNext()));
            }
            else
            {
                MessageBox.Show(TranslationManager.Instance.Translate("Installer_Error_DownloadFailed").ToString(),
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Application.Current.Shutdown(-1);
            }
        }

        /// <summary>
        /// On error, the method returns right after Shutdown because Shutdown does not stop this
        /// method. Without that return, the trust entry would still be added and MoveNext posted.
        /// </summary>
        private void Host_GetManifestCompleted(object sender, GetManifestCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(TranslationManager.Instance.Translate("Installer_Error_ManifestRetrievalFailed").ToString(),
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Application.Current.Shutdown(-1);
                return;
            }
            // Adds to the user's application trust list an entry that gives the manifest's
            // identity an unrestricted permission set and marks it to run. The posted MoveNext
            // then enters CheckingRequirements.
            var trust = new ApplicationTrust();
            trust.DefaultGrantSet = new PolicyStatement(new PermissionSet(System.Security.Permissions.PermissionState.Unrestricted));
            trust.ApplicationIdentity = e.ApplicationIdentity;
            trust.IsApplicationTrustedToRun = true;
            ApplicationSecurityManager.UserApplicationTrusts.Add(trust);
            Application.Current.Dispatcher.BeginInvoke(new Action(() => MoveNext()));
        }

        private void GetManifest()
        {
            host.GetManifestAsync();
        }

        /// <summary>
        /// AssertApplicationRequirements throws when the requirements are not met; the true
        /// argument lets it grant trust to the application. On failure it returns false after
        /// calling Shutdown(-1), so the setter skips its MoveNext, because Shutdown does not stop
        /// the current call.
        /// </summary>
        private bool CheckRequirements()
        {
            try
            {
                host.AssertApplicationRequirements(true);
                Thread.Sleep(1000);
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Application.Current.Shutdown(-1);
                return false;
            }
        }

        private void StartDownloading()
        {
            host.DownloadApplicationAsync();
        }

        /// <summary>
        /// Starts iexplore with ApplicationPath, the ShortcutAppId stored when the download
        /// succeeded, as its argument.
        /// </summary>
        private void StartApplication()
        {
            Process.Start("iexplore", ApplicationPath);
        }
    }
}

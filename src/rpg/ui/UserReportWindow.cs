/*
 * Collects a bug, suggestion or performance report through Unity Cloud User Reporting. Opening the
 * window asks the client for a new report, and once it arrives a screenshot is captured if the
 * toggle is on, with _MainObject hidden and the caller's prepare and after callbacks invoked
 * around the capture. Submitting checks three text fields, adds the optional log and save
 * attachments and the category fields, then sends the report while a progress bar shows upload
 * progress. The outcome starts a countdown, after which Update closes and destroys the window.
 * Update also restarts the reporting updater coroutine each frame, and closing clears screenshots
 * and calls the finished callback.
 */
using System;
using pellavel;
using pellavel.unity;
using pellavel.utils;
using UnityEngine;
using UnityEngine.UI;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;

namespace rpg.ui
{
    public class UserReportWindow : Window
    {
        [SerializeField] private InputField _Subject;
        [SerializeField] private InputField _Description;
        [SerializeField] private InputField _Email;
        [SerializeField] private Toggle _TypeBug;
        [SerializeField] private Toggle _TypeSuggestion;
        [SerializeField] private Toggle _TypePerfomance;
        [SerializeField] private Toggle _AttachScreenshot;
        [SerializeField] private Toggle _AttachLog;
        [SerializeField] private Toggle _AttachSave;

        [SerializeField] private Image _ScreenshotIcon;
        [SerializeField] private GameObject _MainObject;
        [SerializeField] private GameObject _SubmitProgressObject;
        [SerializeField] private Text _SubmitProgressText;
        [SerializeField] private Slider _SubmitProgressSlider;
        [SerializeField] private GameObject _ErrorObject;

        private bool m_onCreateReport;
        /// <summary>
        /// Set once per instance and never reset, so a report is sent at most once before the
        /// window destroys itself.
        /// </summary>
        private bool m_submitted;
        private UserReport m_report;
        /// <summary>
        /// Restarted as a coroutine every frame from Update.
        /// </summary>
        private UnityUserReportingUpdater m_userReportingUpdater;
        private Action m_prepareToTakeScreenshotCallback;
        private Action m_afterScreenshotTakenCallback;
        private Action m_finishedCallback;
        private IInputActions m_input;
        /// <summary>
        /// Seconds left before the window destroys itself, and 0 when none is pending. While it is
        /// positive, the cancel input is ignored.
        /// </summary>
        private float m_closeCountdown;

        private const int SCREENSHOT_WIDTH = 1024;
        private const float ERROR_DISPLAY_TIME = 2f;
        private const float OK_DISPLAY_TIME = 1f;
        /// <summary>
        /// The index order matches the toggle checks in SubmitReport: bug, suggestion, then
        /// performance.
        /// </summary>
        private readonly static string[] REPORT_TYPES = new [] { "bug", "suggestion", "perfomance_issue" };

        /// <summary>
        /// Returns silently if the window cannot be created. The callbacks are stored before
        /// OpenWindow, so they are in place before OnOpenWindow can start a capture.
        /// </summary>
        public static void ShowReportWindow(IInputActions input, Action prepareToTakeScreenshot, Action afterScreenshotTaken, Action finished = null)
        {
            var window = ObjectCreator.CreateUserReportWindow();
            if (!window)
            {
                return;
            }
            window.m_input = input;
            window.m_prepareToTakeScreenshotCallback = prepareToTakeScreenshot;
            window.m_afterScreenshotTakenCallback = afterScreenshotTaken;
            window.m_finishedCallback = finished;
            window.OpenWindow();
        }

        protected override void Awake()
        {
            base.Awake();
            // The icon stays invisible until a screenshot has been loaded into it.
            _ScreenshotIcon.color = Color.clear;

            _AttachScreenshot.onValueChanged.AddListener(OnTakeScreenshotChanged);

            Localization.LocalizeUI(gameObject);

            m_userReportingUpdater = new UnityUserReportingUpdater();
            // Configure runs before OnOpenWindow first touches CurrentClient.
            UnityUserReporting.Configure();
        }

        protected override void OnOpenWindow()
        {
            UnityUserReporting.CurrentClient.ClearScreenshots();
            UnityUserReporting.CurrentClient.IsSelfReporting = true;
            UnityUserReporting.CurrentClient.SendEventsToAnalytics = true;
            // m_report stays null until this callback runs, and until then SubmitReport and
            // UpdateScreenshot do nothing.
            UnityUserReporting.CurrentClient.CreateUserReport(report =>
            {
                m_report = report;
                TakeScreenshotChecked();
            });
        }

        protected override void OnCloseWindow()
        {
            m_report = null;
            UnityUserReporting.CurrentClient.ClearScreenshots();
            m_userReportingUpdater.Reset();
            m_finishedCallback?.Invoke();
            StopAllCoroutines();
        }

        private void Update()
        {
            float dt = GameTime.realDeltaTime;
            // ManualUpdate runs before the close checks, so the base window's scrolling still runs
            // on the frame the window closes.
            ManualUpdate(dt);
            // A success closes the window after 1 second and a failure after 2.
            if (m_closeCountdown > 0)
            {
                m_closeCountdown -= dt;
                if (m_closeCountdown <= 0)
                {
                    DestroyWindow();
                    return;
                }
            }
            else if (m_input.cancel.down)
            {
                DestroyWindow();
                return;
            }
            // The updater is reset and restarted every frame.
            m_userReportingUpdater.Reset();
            StartCoroutine(m_userReportingUpdater);
        }

        private void DestroyWindow()
        {
            CloseWindow();
            ObjectHelper.Destroy(this);
        }

        public void UI_Cancel()
        {
            DestroyWindow();
        }

        public void UI_Submit()
        {
            // The three checks are separate statements, so every empty field turns red in one pass
            // instead of stopping at the first.
            bool checkEmail = Check(_Email);
            bool checkSubject = Check(_Subject);
            bool checkDescription = Check(_Description);
            if (checkEmail && checkSubject && checkDescription)
            {
                SubmitReport(m_report);
            }
        }

        private bool Check(InputField field)
        {
            // Only emptiness is checked; a field holding just spaces passes.
            var check = !string.IsNullOrEmpty(field.text);
            field.image.color = check ? Color.white : Color.red;
            return check;
        }

        private void SubmitReport(UserReport report)
        {
            if (m_submitted || report == null)
            {
                return;
            }
            m_submitted = true;

            if (_AttachLog.isOn)
            {
                // The log text is turned into bytes with AsciiStringToBytes.
                report.Attachments.Add(new UserReportAttachment("quest_hunger_log.txt", "quest_hunger_log.txt", "text/plain", pellavel.utils.String.AsciiStringToBytes(LOG.GetLog())));
            }
            if (_AttachSave.isOn)
            {
                report.Attachments.Add(new UserReportAttachment("quest_hunter_save", "quest_hunter_save", "text/plain", App.GetSaveData()));
            }

            // Captures a screenshot now if the toggle is on and the report holds none yet.
            TakeScreenshotChecked();

            // The first checked toggle wins in the order bug, suggestion, performance, and
            // "unknown" is used when none is on.
            var category = "unknown";
            if (_TypeBug.isOn)
            {
                category = REPORT_TYPES[0];
            }
            else if (_TypeSuggestion.isOn)
            {
                category = REPORT_TYPES[1];
            }
            else if (_TypePerfomance.isOn)
            {
                category = REPORT_TYPES[2];
            }

            // The category is recorded as both a dimension and a field.
            report.Dimensions.Add(new UserReportNamedValue("Category", category));
            report.Fields.Add(new UserReportNamedValue("Category", category));
            report.Summary = _Subject.text;
            report.Fields.Add(new UserReportNamedValue { Name = "Description", Value = _Description.text });
            report.Fields.Add(new UserReportNamedValue { Name = "Email", Value = _Email.text });

            _SubmitProgressSlider.minValue = 0f;
            _SubmitProgressSlider.maxValue = 1f;
            _SubmitProgressSlider.value = 0f;
            _SubmitProgressSlider.wholeNumbers = false;
            _SubmitProgressText.text = null;
            _SubmitProgressObject.SetActive(true);

            UnityUserReporting.CurrentClient.SendUserReport(report, (uploadProgress, downloadProgress) =>
            {
                // Upload progress appears as a whole percentage, so 0.456 shows as about 46%.
                _SubmitProgressText.text = $"{uploadProgress:P0}";
                _SubmitProgressSlider.value = uploadProgress;
            }, (success, ur) =>
            {
                if (success)
                {
                    // On success the progress panel stays visible until the countdown ends; on
                    // failure it is swapped for the error panel.
                    m_closeCountdown = OK_DISPLAY_TIME;
                }
                else
                {
                    _SubmitProgressObject.SetActive(false);
                    _ErrorObject.SetActive(true);
                    m_closeCountdown = ERROR_DISPLAY_TIME;
                }
            });
        }

        private void OnTakeScreenshotChanged(bool take)
        {
            UpdateScreenshot(take);
        }

        /// <summary>
        /// Capturing only when the report has no screenshots avoids adding a second one when this
        /// runs both on open and on submit.
        /// </summary>
        private void TakeScreenshotChecked()
        {
            if (_AttachScreenshot.isOn && m_report != null)
            {
                if (m_report.Screenshots == null || m_report.Screenshots.Count == 0)
                {
                    UpdateScreenshot(true);
                }
            }
        }

        /// <summary>
        /// Turning the toggle off clears the screenshots from both the client and the report and
        /// hides the icon. Turning it on hides the main UI and asks the caller to prepare before
        /// capturing.
        /// </summary>
        private void UpdateScreenshot(bool take)
        {
            if (m_report == null)
            {
                return;
            }

            if (!take)
            {
                _ScreenshotIcon.sprite = null;
                _ScreenshotIcon.color = Color.clear;
                UnityUserReporting.CurrentClient.ClearScreenshots();
                m_report.Screenshots.Clear();
                return;
            }

            m_prepareToTakeScreenshotCallback?.Invoke();

            var aspect = (float)Screen.height / Screen.width;
            // The height follows the screen aspect at a fixed width: a 1920×1080 screen gives 1024
            // × 0.5625 = 576.
            var height = (int)(SCREENSHOT_WIDTH * aspect);
            _MainObject.SetActive(false);

            UnityUserReporting.CurrentClient.TakeScreenshot(SCREENSHOT_WIDTH, height, s =>
             {
                 // Runs asynchronously; if the window closed first, m_report is null and the capture is
                 // dropped, but the caller still gets its UI back.
                 if (m_report == null)
                 {
                     m_afterScreenshotTakenCallback?.Invoke();
                     return;
                 }
                 // Once the capture is stored, the main UI is shown again and the caller is told
                 // the capture finished.
                 m_report.Screenshots.Add(s);

                 _MainObject.SetActive(true);
                 m_afterScreenshotTakenCallback?.Invoke();

                 var bytes = Convert.FromBase64String(s.DataBase64);
                 var texture = new Texture2D(1, 1);
                 // LoadImage resizes the 1×1 placeholder texture to the decoded image's size, and
                 // the sprite then covers the whole texture.
                 texture.LoadImage(bytes);
                 _ScreenshotIcon.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                 _ScreenshotIcon.preserveAspect = true;
                 _ScreenshotIcon.color = Color.white;
             });
        }
    }
}

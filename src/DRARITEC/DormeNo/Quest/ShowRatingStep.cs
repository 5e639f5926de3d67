/*
 * Asks for a rating the first time the step runs on a device and simply completes on later runs.
 * One window serves two stages: OK on the first question leads to a rating prompt and Cancel to a
 * feedback prompt; in the second stage OK opens an external URL and Cancel just closes. Each
 * ending path closes the window, marks the data completed and completes the step through the
 * stored observer.
 */
using DRARITEC.Statistics;
using DRARITEC.UI;
using DRARITEC.DormeNo.UI;
using UnityDI;
using UniRx;
using UnityEngine;
using UnityUi.Localization;
using Localization = UnityUi.Localization.Localization;

namespace DRARITEC.DormeNo.Quest
{
    public class ShowRatingStep : QuestStepData
    {

    }

    public class ShowRatingLogic : IDependent, IQuestStep
    {
        private const string _appleId = "APPLE_APP_ID";
        private const string _googleStoreId = "com.example.game";
        private IObserver<Unit> _observer;
        private ShowRatingStep _data;
        [Dependency]
        public BaseUiController UiController { get; set; }

        public QuestStepData Data
        {
            get { return _data; }
        }

        public void Init(QuestStepData data)
        {
            _data = data as ShowRatingStep;
        }

        public void OnInjected()
        {
        }

        public IObservable<Unit> RunStep()
        {

            return Observable.Create<Unit>(obs =>
            {
                if (_data.IsCompleted)
                {
                    obs.OnCompleted();
                }
                else
                {
                    _observer = obs;
                    // The key is written before the dialog opens, so leaving mid-dialog still
                    // counts as shown and the next run just completes.
                    bool rattingShowed = PlayerPrefs.HasKey("RattingDialogShow");
                    PlayerPrefs.SetInt("RattingDialogShow", 1);
                    PlayerPrefs.Save();
                    if (!rattingShowed)
                        ShowFirstRattingDialog();
                    else
                    {
                        _data.IsCompleted = true;
                        _observer.OnCompleted();
                    }
                }

                return Disposable.Empty;
            });

        }

        /// <summary>
        /// Opens the window by name and sets its message from the given localization key.
        /// </summary>
        private RattingWindow RattingWindow(string title)
        {
            RattingWindow rattingWindow = UiController.OpenWindow("RattingWindow") as RattingWindow;
            rattingWindow.SetMesssageText(UnityUi.Localization.Localization.Get(title));
            return rattingWindow;
        }

        [ContextMenu ("ShowWindow")]
        private void ShowFirstRattingDialog()
        {
            RattingWindow rattingWindow = RattingWindow("REVIEW_QUESTION_TITLE");
            // The step stays pending until one of these handler chains reaches FinallyCloseWindow.
            rattingWindow.OnOkClick += ShowSecondRattingDialog;
            rattingWindow.OnCancelClick += ShowSecondRattingDialogNegative;
        }

        /// <summary>
        /// Runs on OK at the first stage and turns the same window into the rating prompt.
        /// </summary>
        private void ShowSecondRattingDialog(Window dialog)
        {
            RattingWindow rattingWindow = dialog as RattingWindow;
            // A sender that is not a RattingWindow is closed and the step completes, so the quest
            // line does not wait forever.
            if (rattingWindow == null)
            {
                dialog.Close();
                UnityEngine.Debug.LogError("Can't find RatingWindow");
                _data.IsCompleted = true;
                _observer.OnCompleted();
                return;
            }

            // The first-stage handlers are removed before the second-stage ones are added; on the
            // same window both would otherwise fire on the next click.
            rattingWindow.OnOkClick -= ShowSecondRattingDialog;
            rattingWindow.OnCancelClick -= ShowSecondRattingDialogNegative;

            rattingWindow.SetMesssageText(UnityUi.Localization.Localization.Get("REVIEW_RATE_TITLE"));
            rattingWindow.OnOkClick += OnClickUrlRatting;
            rattingWindow.OnCancelClick += CloseRattingWindow;
        }

        /// <summary>
        /// Runs on Cancel at the first stage and turns the same window into the feedback prompt.
        /// </summary>
        private void ShowSecondRattingDialogNegative(Window dialog)
        {
            RattingWindow rattingWindow = dialog as RattingWindow;
            if (rattingWindow == null)
            {
                dialog.Close();
                UnityEngine.Debug.LogError("Can't find RatingWindow");
                _data.IsCompleted = true;
                _observer.OnCompleted();
                return;
            }

            rattingWindow.OnOkClick -= ShowSecondRattingDialog;
            rattingWindow.OnCancelClick -= ShowSecondRattingDialogNegative;

            rattingWindow.SetMesssageText(UnityUi.Localization.Localization.Get("REVIEW_FEEDBACK_TITLE"));
            rattingWindow.OnOkClick += OpenFeedbackForm;
            rattingWindow.OnCancelClick += CloseRattingWindow;
        }

        private void OnClickUrlRatting(Window dialog)
        {
            RattingWindow rattingWindow = dialog as RattingWindow;
            if (rattingWindow != null)
            {
                rattingWindow.OnOkClick -= OnClickUrlRatting;
                FinallyCloseWindow(rattingWindow);
            }

            // The URL is opened after FinallyCloseWindow has already completed the step.
            Application.OpenURL("market://details?id=com.example.game");
        }

        public void OpenFeedbackForm(Window dialog)
        {
            RattingWindow rattingWindow = dialog as RattingWindow;
            if (rattingWindow != null)
            {
                rattingWindow.OnOkClick -= OpenFeedbackForm;
                FinallyCloseWindow(rattingWindow);
            }

            Application.OpenURL("mailto:support@studio.example");
        }

        private void CloseRattingWindow(Window dialog)
        {
            RattingWindow rattingWindow = dialog as RattingWindow;
            if (rattingWindow != null)
            {
                rattingWindow.OnCancelClick -= CloseRattingWindow;
                FinallyCloseWindow(rattingWindow);
            }
        }

        /// <summary>
        /// Shared end of every dialog path: closes the window and completes the step.
        /// </summary>
        private void FinallyCloseWindow(RattingWindow rattingWindow)
        {
            rattingWindow.Close();
            _data.IsCompleted = true;
            _observer.OnCompleted();
        }
    }
}

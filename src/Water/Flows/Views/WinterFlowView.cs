/*
 * Drives the in-level and result UI for an event-linked level. Initialize shows the game panel,
 * sets the level caption and the hand hint, and picks the completion reward from the level number.
 * Update runs every frame and refreshes the hint button, the countdown timer and the idle nudge.
 * OnCompleted starts ResultCoroutine, which fades, may capture a preview, swaps to the result
 * panel and animates it in. ShowHint pays for a hint with a held hint, coins or a rewarded ad.
 * NextLevelCoroutine pays the reward, then either goes home once the event's target level is
 * reached or reloads the Game scene with the next level; the static retryCount is also raised by
 * WinterFlow on failure.
 */
using DG.Tweening;
using Five;
using Albeza;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Water.Items;
using TMPro;

namespace Water.Flows.Views
{
    public class WinterFlowView : BaseFlowView
    {
        /// <summary>
        /// Static, so it is shared by all instances and survives scene reloads. It counts retries
        /// and failures since the last ResetRetryCounter, and at two or more it can show the hand
        /// hint in Initialize.
        /// </summary>
        public static int retryCount;
        /// <summary>
        /// Seconds without a held mouse button while no hint is shown. Update uses it to decide
        /// when to wiggle the hint button.
        /// </summary>
        private float playerIdleDuration;
        /// <summary>
        /// A value of 0 pays the reward in coins and 1 pays it in hints. It is set in Initialize
        /// and read when the result panel is built and when NextLevelCoroutine pays out.
        /// </summary>
        private int rewardType;
        private int reward;
        /// <summary>
        /// The hint count last written to hintQuantityText. Starting at -1 makes the first Update
        /// write the count whenever it is non-negative.
        /// </summary>
        private long lastHints = -1;
        /// <summary>
        /// Static, so user properties are sent to Tracker at most once per process run, on the
        /// first completion where Tracker is ready.
        /// </summary>
        private static bool isUserPropertiesInitialized = false;

        #region UI Components
        [Header("UI")]
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI hintQuantityText;

        [Header("Panel Game")]
        public RectTransform panelGame;
        public Button buttonHint;
        public RectTransform buttonHintInventory;
        public RectTransform buttonHintBuy;
        public RectTransform buttonHintVideo;
        public TextMeshProUGUI buttonHintPriceText;
        public ButtonWatchAds buttonHintWatchAds;
        public RectTransform panelTimer;
        public TextMeshProUGUI panelTimerText;
        public RectTransform tutorialHandHint;


        [Header("Panel Result")]
        public RectTransform panelResult;
        public TextMeshProUGUI resultTitleText;
        public TextMeshProUGUI resultLevelText;
        public CanvasGroup ribbonCompleted;
        public GameObject confetti;
        public RectTransform panelRewardTitle;
        public RectTransform panelReward;
        public RectTransform rewardCoin;
        public RectTransform rewardHint;
        public TextMeshProUGUI rewardText;
        public RectTransform buttonNextLevel;
        public RectTransform buttonOk;
        /// <summary>
        /// Extra result elements that start at zero scale and pop in one by one at the end of
        /// ResultCoroutine. Inactive ones are skipped.
        /// </summary>
        public RectTransform[] animatedTransforms;

        [Header("Sounds")]
        public AudioClip soundComplete;
        /// <summary>
        /// Names the event whose progress is raised on completion and whose targetValue ends the
        /// run. It also labels the coin and hint payouts.
        /// </summary>
        public string eventId;
        #endregion

        /// <summary>
        /// Called by NextLevelCoroutine before leaving the level, so the retry-based hand hint in
        /// Initialize starts over.
        /// </summary>
        public static void ResetRetryCounter()
        {
            retryCount = 0;
        }

        public override void Initialize()
        {
            panelGame.gameObject.SetActive(true);
            panelResult.gameObject.SetActive(false);

            // The same localized caption goes on both the game panel and the result panel, with
            // the current level filling placeholder 0.
            levelText.text = resultLevelText.text = Localization.GetText("level_title", new Dictionary<string, string>() { { "0", GameController.Instance.CurrentLevel.ToString() } });

            // The hand hint appears only after two or more retries, while showHintOnRetry is off,
            // and only up to the remote hint/hand level. For example, retryCount 2 on level 3 with
            // a remote value of 5 shows it.
            tutorialHandHint.gameObject.SetActive(retryCount >= 2 && !GameController.showHintOnRetry && GameController.Instance.CurrentLevel <= RemoteVars.Get<int>("hint", "hand"));

            buttonHint.gameObject.SetActive(true);
            // Sets the inventory, buy or video face now instead of waiting for the first Update.
            UpdateButtonHint();

            // Defaults to a coin reward of zero, which levels outside 1 to 10 keep.
            rewardType = 0;
            reward = 0;
            long currentLevel = GameController.Instance.CurrentLevel;
            if (currentLevel >= 1 && currentLevel <= 10)
            {
                // Indexed by level minus one. Levels 1, 3 and 5 give 1, 2 and 3 hints; levels 2
                // and 4 give 20 and 30 coins; levels 6 to 10 give 40 coins.
                switch (currentLevel - 1)
                {
                    case 0: rewardType = 1; reward = 1; break;
                    case 1: reward = 20; break;
                    case 2: rewardType = 1; reward = 2; break;
                    case 3: reward = 30; break;
                    case 4: rewardType = 1; reward = 3; break;
                    case 5: reward = 40; break;
                    case 6: reward = 40; break;
                    case 7: reward = 40; break;
                    case 8: reward = 40; break;
                    case 9: reward = 40; break;
                }
            }
        }

        private void Update()
        {
            // All per-frame UI work stops once the level is completed, leaving the result
            // coroutine in control.
            if (GameController.Instance.IsCompleted)
            {
                return;
            }

            // Any held press counts as activity: it resets the idle timer and cancels a running
            // wiggle on the hint button.
            if (Input.GetMouseButton(0))
            {
                playerIdleDuration = 0;
                buttonHint.transform.DOKill();
            }

            long hints = AppController.Instance.Hints;
            // The text is rewritten only when the count changes, not every frame.
            if (lastHints != hints)
            {
                hintQuantityText.text = hints.ToString();
                lastHints = hints;
            }

            UpdateButtonHint();

            // The countdown shows only while a simulation runs unfinished and the remaining time
            // is at or below SimulationMinResetDuration. The number is rounded up, so 2.1 seconds
            // shows 3.
            if (GameController.Instance.TimeRemaining <= GameController.Instance.SimulationMinResetDuration && LevelController.Instance.IsSimulated && !LevelController.Instance.IsFinished)
            {
                panelTimer.gameObject.SetActive(true);
                panelTimerText.text = Mathf.CeilToInt(GameController.Instance.TimeRemaining).ToString();
            }
            else
            {
                panelTimer.gameObject.SetActive(false);
            }

            // Idle time builds only while no hint is on screen and the hand hint is hidden.
            if (!DrawController.Instance.IsHintShown && !GameController.Instance.IsCompleted && !tutorialHandHint.gameObject.activeSelf)
            {
                playerIdleDuration += Time.deltaTime;

                // After 10 idle seconds the button gets a left then right punch rotation of 0.1 s
                // each. Subtracting 3 means that, while the player stays idle, the next wiggle
                // comes about 3 seconds later instead of every frame.
                if (playerIdleDuration > 10f)
                {
                    Transform buttonHintTransform = buttonHint.transform;
                    if (!DOTween.IsTweening(buttonHintTransform))
                    {
                        Sequence sequence = DOTween.Sequence();
                        sequence.Append(buttonHintTransform.DOPunchRotation(Vector3.forward * -10f, 0.1f, 10, 1f));
                        sequence.Append(buttonHintTransform.DOPunchRotation(Vector3.forward * 10f, 0.1f, 10, 1f));
                        sequence.Play();
                        playerIdleDuration -= 3;
                    }
                }
            }
        }

        /// <summary>
        /// Shows exactly one of three hint button faces. The inventory face shows when hints are
        /// held; the buy face shows when remote hint/mode is 0 and none are held; otherwise the
        /// video face shows. Nothing changes while the hint button itself is hidden.
        /// </summary>
        private void UpdateButtonHint()
        {
            if (!buttonHint.gameObject.activeSelf)
            {
                return;
            }

            buttonHintInventory.gameObject.SetActive(AppController.Instance.Hints > 0);
            buttonHintBuy.gameObject.SetActive(RemoteVars.Get<int>("hint", "mode") == 0 && !buttonHintInventory.gameObject.activeSelf);
            buttonHintVideo.gameObject.SetActive(!buttonHintBuy.gameObject.activeSelf && !buttonHintInventory.gameObject.activeSelf);
            // forceEnabled follows the inventory face, which is active only when hints are held.
            buttonHintWatchAds.forceEnabled = buttonHintInventory.gameObject.activeSelf;

            // Keeps the hand hint pinned over the hint button on every refresh.
            if (tutorialHandHint.gameObject.activeSelf)
            {
                 tutorialHandHint.transform.position = buttonHint.transform.position;
            }
        }

        /// <summary>
        /// The result sequence spans several frames, so it runs as a coroutine.
        /// </summary>
        public override void OnCompleted()
        {
            StartCoroutine(ResultCoroutine());
        }

        private IEnumerator ResultCoroutine()
        {
            // Input is blocked during the 2 second pause after completion and enabled again before
            // the fade starts.
            AlbezaController.Instance.DisableInput();

            if (!isUserPropertiesInitialized && Tracker.IsReady)
            {
                Tracker.Instance.UpdateUserProperties();
                isUserPropertiesInitialized = true;
            }

            // The level is read before the fade, so the preview, the saved thumbnail and the
            // button choice all use the completed level number.
            long currentLevel = GameController.Instance.CurrentLevel;
            // Counts this completed level toward the event by 1.
            Events.GetEvent(eventId).IncrementProgress("level", 1f, true);

            AlbezaController.Instance.DisableInput();

            yield return Wait.For(2f);

            AlbezaController.Instance.EnableInput();

            bool isPanelFadeDone = false;
            bool isCaptureDone = false;

            // The fade callback clears hints and, when the level has a thumbnail prefix, captures
            // a preview saved under the level number. If there is no prefix, the capture is marked
            // done at once.
            PanelFade.Show(() =>
            {
                isPanelFadeDone = true;
                DrawController.Instance.ClearHints();

                if (!string.IsNullOrEmpty(LevelController.Instance.ThumbnailPrefix))
                {
                    ThumbnailCapturer.Instance.Capture((Texture2D texture) =>
                    {
                        AppController.Instance.SaveLevelPreview(currentLevel, texture, LevelController.Instance.ThumbnailPrefix);
                        isCaptureDone = true;
                    });
                }
                else
                {
                    isCaptureDone = true;
                }
            });

            // Polls once per frame until both the fade and the capture have reported done.
            while (!(isPanelFadeDone && isCaptureDone))
            {
                yield return null;
            }

            PanelFade.Hide();

            // Tears down the level behind the result panel: spawned objects and drawn lines are
            // removed and the level object is hidden.
            panelGame.gameObject.SetActive(false);
            panelResult.gameObject.SetActive(true);
            AppController.Instance.ClearSpawnedObjects();
            DrawController.Instance.ClearLines();
            LevelController.Instance.gameObject.SetActive(false);

            EventItem ev = Events.GetEvent(eventId);

            // Reaching the event's targetValue shows Ok instead of Next. For example, with target
            // 10, level 10 shows Ok and level 9 shows Next. The chosen button starts at zero scale
            // and is scaled in later.
            if (currentLevel >= ev.targetValue)
            {
                buttonOk.gameObject.SetActive(true);
                buttonNextLevel.gameObject.SetActive(false);
                buttonOk.transform.localScale = Vector3.zero;
            }
            else
            {
                buttonOk.gameObject.SetActive(false);
                buttonNextLevel.gameObject.SetActive(true);
                buttonNextLevel.transform.localScale = Vector3.zero;
            }

            // Every animated element is collapsed to zero scale so it can pop in, and the reward
            // icon follows rewardType.
            panelRewardTitle.localScale = Vector3.zero;
            panelReward.localScale = Vector3.zero;
            rewardCoin.gameObject.SetActive(rewardType == 0);
            rewardHint.gameObject.SetActive(rewardType == 1);
            rewardText.text = reward.ToString();

            for (int i = 0; i < animatedTransforms.Length; i++)
            {
                animatedTransforms[i].transform.localScale = Vector3.zero;
            }

            ribbonCompleted.alpha = 0f;

            yield return Wait.For(0.3f);

            // The ribbon's designed scale is kept, then the ribbon shrinks from scale 3 to it over
            // 0.3 s while fading in. Confetti and a haptic pulse fire when it lands.
            float startScale = ribbonCompleted.transform.localScale.x;

            ribbonCompleted.transform.localScale = Vector2.one * 3f;
            ribbonCompleted.transform.DOScale(startScale, 0.3f).SetEase(Ease.InQuad).OnComplete(() =>
            {
                confetti.SetActive(true);
                AlbezaController.Instance.TriggerTaptic(2);
            });
            ribbonCompleted.DOFade(1f, 0.2f);

            // Timing from the ribbon start: the sound plays at 0.1 s, the title at about 1.0 s,
            // the reward panel at 1.1 s, the end button at 1.6 s, then each active animated
            // transform follows 0.1 s apart.
            yield return Wait.For(0.1f);

            AudioManager.Instance.Play(soundComplete);

            yield return Wait.For(0.9f);

            panelRewardTitle.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

            yield return Wait.For(0.1f);

            panelReward.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

            yield return Wait.For(0.5f);

            // Repeats the target check so the button that is animated is the one made active
            // earlier.
            if (currentLevel >= ev.targetValue)
            {
                buttonOk.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
            }
            else
            {
                buttonNextLevel.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
            }

            yield return Wait.For(0.1f);

            for (int i = 0; i < animatedTransforms.Length; i++)
            {
                if (animatedTransforms[i].gameObject.activeSelf)
                {
                    animatedTransforms[i].DOScale(1f, 0.3f).SetEase(Ease.OutBack);
                    yield return Wait.For(0.1f);
                }
            }
        }

        /// <summary>
        /// A hint already on screen blocks a new one unless remote skip/mode is 2. With level
        /// metadata, a held hint is spent first, then coins when hint/mode is 0, otherwise a
        /// rewarded ad. Without metadata an error popup shows instead.
        /// </summary>
        public void ShowHint()
        {
            if (DrawController.Instance.IsHintShown && RemoteVars.Get<int>("skip", "mode") != 2)
            {
                MNPopup popup = new MNPopup(Localization.GetText("hint"), Localization.GetText("no_hint"));
                popup.AddAction(Localization.GetText("ok"), () => { });
                popup.Show();
            }
            else if (LevelController.Instance.Metadata != null)
            {
                if (AppController.Instance.Hints > 0)
                {
                    // The hint is deducted before it is shown, and the logged price is 0 because
                    // no coins change hands.
                    AppController.Instance.AddHints(-1, GameController.Instance.CurrentGameClass);
                    ShowHintInternal(0);
                }
                else if (RemoteVars.Get<int>("hint", "mode") == 0)
                {
                    // For example, with a price of 50 and 40 coins the shop opens and no hint is
                    // shown. With 60 coins, 50 are taken and the hint is shown with price 50
                    // logged.
                    int price = RemoteVars.Get<int>("hint", "price");

                    if (AppController.Instance.Coins >= price)
                    {
                        AppController.Instance.AddCoins(-price, "hint", "hint");
                        ShowHintInternal(price);
                    }
                    else
                    {
                        AppController.Instance.OpenShop();
                    }
                }
                else
                {
                    // The push counter rises on every ad request. The watch counter rises only
                    // inside the callback that shows the hint.
                    SecurePrefs.AddLong("tracker_hint_push", 1);
                    AppController.Instance.ShowRewardedAd(() =>
                    {
                        ShowHintInternal(0);

                        SecurePrefs.AddLong("tracker_hint_watch", 1);
                    }, "game");
                }
            }
            else
            {
                MNPopup popup = new MNPopup(Localization.GetText("error"), Localization.GetText("unknown_error"));
                popup.AddAction(Localization.GetText("ok"), () => { });
                popup.Show();
            }
        }

        /// <summary>
        /// Common end of all three payment paths: log the price, show the hint, then hide the hand
        /// hint.
        /// </summary>
        private void ShowHintInternal(int price)
        {
            LogHintEvent(price);

            DrawController.Instance.Hint();
            tutorialHandHint.gameObject.SetActive(false);
        }

        private void LogHintEvent(int price)
        {
            // The logged payload combines the basic tracker payload with the hint payload built
            // from the price.
            Tracker.Instance.Log("player.useHint", new Dictionary<string, object>[] { Tracker.PayloadBasic(), AppController.PayloadHint(price) });
        }

        /// <summary>
        /// Loads the TutorialChallenges scene additively and waits frame by frame for its
        /// controller singleton to exist. It then makes the controller's skip action advance to the
        /// next level.
        /// </summary>
        private IEnumerator ShowTutorialChallenges()
        {
            SceneManager.LoadScene("TutorialChallenges", LoadSceneMode.Additive);

            while (TutorialChallengesController.Instance == null)
            {
                yield return null;
            }

            TutorialChallengesController.Instance.onSkip.AddListener(() =>
            {
                NextLevel();
            });
        }
        #region Button Listener
        /// <summary>
        /// Pays the reward fixed in Initialize, with a currency effect starting at the pointer
        /// position. Progress is saved before the 1.5 s wait for the effect.
        /// </summary>
        public IEnumerator NextLevelCoroutine()
        {
            AlbezaController.Instance.DisableInput();

            if (rewardType == 0)
            {
                AppController.Instance.AddCoins(reward, eventId);
                CurrencyEffectController.Instance.SpawnCoins(reward, Input.mousePosition, PanelCoins.Instance);
            }
            else
            {
                AppController.Instance.AddHints(reward, eventId);
                CurrencyEffectController.Instance.SpawnHints(reward, Input.mousePosition, PanelHints.Instance);
            }

            AlbezaController.Instance.SaveProgress();

            yield return Wait.For(1.5f);

            EventItem ev = Events.GetEvent(eventId);
            long currentLevel = GameController.Instance.CurrentLevel;

            // Retries are cleared before either exit, so the next level does not get the hand hint
            // from earlier retries.
            ResetRetryCounter();

            // Past the event's target the run ends at Home, with no interstitial ad and no reload.
            if (currentLevel >= ev.targetValue)
            {
                Home();
                yield break;
            }

            AppController.Instance.ShowInterstitialAd();

            // Under the fade, Game is unloaded and then loaded additively again. SetGameInfo sets
            // CurrentLevel + 1 before the load is requested.
            PanelFade.Show(() =>
            {
                AlbezaController.Instance.EnableInput();
                AppController.Instance.ClearSpawnedObjects();
                GameController.showHintOnRetry = false;
                SceneManager.UnloadSceneAsync("Game");
                GameController.SetGameInfo(GameController.Instance.CurrentGameClass, GameController.Instance.CurrentLevel + 1);
                SceneManager.LoadScene("Game", LoadSceneMode.Additive);
            });
        }

        public void NextLevel()
        {
            StartCoroutine(NextLevelCoroutine());
        }

        public void Shop()
        {
            AppController.Instance.OpenShop();
        }
        #endregion

        /// <summary>
        /// Each retry raises the shared counter before the base retry runs.
        /// </summary>
        public override void Retry()
        {
            retryCount++;
            base.Retry();
        }
    }
}

/*
 * Runs the in-game and result screens for one event level. During play, Update refreshes the hint
 * button and its count, shows a countdown when simulation time runs low, and shakes the hint
 * button after ten idle seconds. On completion, a coroutine records event progress and a
 * completion timestamp in whole UTC seconds, fades out, saves a level thumbnail, then animates the
 * result panel and grants the reward that Initialize chose. The stored timestamp gates the next
 * level: within a day of it, the player either waits on a live countdown or watches a rewarded ad,
 * whose callback zeroes the timestamp and loads the next level.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Five;
using Albeza;

namespace Water.Flows.Views
{
    public class EasterFlowView : BaseFlowView
    {
        /// <summary>
        /// Static so it keeps its value while the Game scene is reloaded for a retry. Retry
        /// increments it, ForceNextLevel resets it, and Initialize shows the tutorial hand from the
        /// second retry on.
        /// </summary>
        public static int retryCount = 0;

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
        public GameObject confettiReward;
        public RectTransform panelRewardTitle;
        public RectTransform panelReward;
        public RectTransform rewardCoin;
        public RectTransform rewardHint;
        public TextMeshProUGUI rewardText;
        public RectTransform rewardGrandPrize;
        public RectTransform panelNextLevel;
        public TextMeshProUGUI panelNextLevelTimerText;
        public RectTransform buttonNextLevel;
        public RectTransform buttonOk;
        public RectTransform tapToClose;
        public RectTransform tapToCloseOverlay;

        public RectTransform[] animatedTransforms;

        [Header("Sounds")]
        public AudioClip soundComplete;

        /// <summary>
        /// Static flag, so user properties go to the tracker at most once per run, on the first
        /// completion where the tracker reports ready.
        /// </summary>
        private static bool isUserPropertiesInitialized = false;
        /// <summary>
        /// Starts at -1 so that the first Update sees a change and writes the label for any
        /// non-negative hint count.
        /// </summary>
        private long lastHints = -1;
        /// <summary>
        /// Seconds without a mouse press while no hint is shown. Update clears it on a press and
        /// subtracts 3 after each shake, so the shake repeats about every 3 seconds once idle time
        /// passes 10.
        /// </summary>
        private float playerIdleDuration;

        /// <summary>
        /// Chooses the reward branch in ClaimReward and the icon on the result panel: 0 is coins, 1
        /// is hints and 2 is the cosmetic grand prize. Initialize only ever sets 0 or 2.
        /// </summary>
        private int rewardType;
        private int reward;

        /// <summary>
        /// Key passed to Events.GetEvent. That event's progress holds "level" and "timestamp", and
        /// its targetValue is the level at which the result shows OK instead of a next-level
        /// control.
        /// </summary>
        public string eventId;

        public static void ResetRetryCounter()
        {
            retryCount = 0;
        }

        public override void Initialize()
        {
            panelGame.gameObject.SetActive(true);
            panelResult.gameObject.SetActive(false);

            // The in-game and result level labels get the same localized string, with the current
            // level substituted for placeholder "0".
            levelText.text = resultLevelText.text = Localization.GetText("level_title", new Dictionary<string, string>()
            {
                { "0", GameController.Instance.CurrentLevel.ToString() }
            });
            
            // The hand appears only after at least two retries, when hint-on-retry is off, and on
            // levels up to the remote "hand" limit. Example: limit 5, level 3, retryCount 2 gives
            // a visible hand.
            tutorialHandHint.gameObject.SetActive(
                retryCount >= 2
                && !GameController.showHintOnRetry
                && GameController.Instance.CurrentLevel <= RemoteVars.Get<int>("hint", "hand")
            );

            // The button must be active before UpdateButtonHint runs, because that method returns
            // early for an inactive button.
            buttonHint.gameObject.SetActive(true);
            UpdateButtonHint();

            // These defaults mean a level outside 1–14 gets 0 coins. Levels 1–13 give 25 coins.
            // Level 14 switches to the grand prize and keeps an amount of 0, which stays hidden
            // because the amount text is turned off for type 2.
            rewardType = 0;
            reward = 0;
            long currentLevel = GameController.Instance.CurrentLevel;
            if (currentLevel >= 1 && currentLevel <= 14)
            {
                switch (currentLevel)
                {
                    case 1: reward = 25; break;
                    case 2: reward = 25; break;
                    case 3: reward = 25; break;
                    case 4: reward = 25; break;
                    case 5: reward = 25; break;
                    case 6: reward = 25; break;
                    case 7: reward = 25; break;
                    case 8: reward = 25; break;
                    case 9: reward = 25; break;
                    case 10: reward = 25; break;
                    case 11: reward = 25; break;
                    case 12: reward = 25; break;
                    case 13: reward = 25; break;
                    case 14: rewardType = 2; break;
                }
            }
        }

        private void Update()
        {
            // Once the level is completed, nothing here runs, so ResultCoroutine alone drives the
            // UI.
            if (GameController.Instance.IsCompleted) return;
            
            // Holding the primary mouse button counts as activity: it clears idle time and kills
            // any running shake tween on the button.
            if (Input.GetMouseButton(0))
            {
                playerIdleDuration = 0;
                buttonHint.transform.DOKill();
            }

            long hints = AppController.Instance.Hints;
            // The label is rewritten only when the count changes, not on every frame.
            if (lastHints != hints)
            {
                hintQuantityText.text = hints.ToString();
                lastHints = hints;
            }
            UpdateButtonHint();

            // The countdown shows only while the level is simulated, not yet finished, and
            // remaining time has dropped to the simulation reset threshold. It is rounded up, so
            // 2.1 seconds displays as 3.
            if (GameController.Instance.TimeRemaining <= GameController.Instance.SimulationMinResetDuration && LevelController.Instance.IsSimulated && !LevelController.Instance.IsFinished)
            {
                panelTimer.gameObject.SetActive(true);
                panelTimerText.text = Mathf.CeilToInt(GameController.Instance.TimeRemaining).ToString();
            }
            else
            {
                panelTimer.gameObject.SetActive(false);
            }

            // Idle time advances only while no hint is drawn and the tutorial hand is hidden.
            if (!DrawController.Instance.IsHintShown && !GameController.Instance.IsCompleted && !tutorialHandHint.gameObject.activeSelf)
            {
                playerIdleDuration += Time.deltaTime;
                if (playerIdleDuration > 10f)
                {
                    Transform buttonHintTransform = buttonHint.transform;
                    // Skips starting a new sequence while a tween is still running on the button,
                    // so shakes don't stack.
                    if (!DOTween.IsTweening(buttonHintTransform))
                    {
                        // Two 0.1 second punch rotations about Z, -10 then +10 degrees, make a
                        // short shake.
                        Sequence seq = DOTween.Sequence();
                        seq.Append(buttonHintTransform.DOPunchRotation(Vector3.forward * -10, 0.1f, 10, 1));
                        seq.Append(buttonHintTransform.DOPunchRotation(Vector3.forward * 10, 0.1f, 10, 1));
                        seq.Play();
                        // Subtracting 3 instead of zeroing keeps the player close to the
                        // threshold: 11 drops to 8, so the next shake comes about 3 seconds later
                        // rather than 10.
                        playerIdleDuration -= 3;
                    }
                }
            }
        }

        /// <summary>
        /// Exactly one hint variant is shown: inventory when hints are owned, otherwise buy when
        /// remote hint mode is 0, otherwise video. The buy and video checks read the active states
        /// set just before them, so these lines must stay in this order.
        /// </summary>
        private void UpdateButtonHint()
        {
            if (!buttonHint.gameObject.activeSelf) return;

            buttonHintInventory.gameObject.SetActive(AppController.Instance.Hints > 0);
            buttonHintBuy.gameObject.SetActive(RemoteVars.Get<int>("hint", "mode") == 0 && !buttonHintInventory.gameObject.activeSelf);
            buttonHintVideo.gameObject.SetActive(!buttonHintBuy.gameObject.activeSelf && !buttonHintInventory.gameObject.activeSelf);
            buttonHintWatchAds.forceEnabled = buttonHintInventory.gameObject.activeSelf;
            if (tutorialHandHint.gameObject.activeSelf)
            {
                // Moves the hand onto the button on every call, so it follows the button if it
                // moves.
                tutorialHandHint.transform.position = buttonHint.transform.position;
            }
        }

        public override void OnCompleted()
        {
            StartCoroutine(ResultCoroutine());
        }

        /// <summary>
        /// Activates one result control and returns it so ResultCoroutine can scale it in. When the
        /// current level has reached the event target, the OK button is used. Otherwise the
        /// countdown panel is used within a day of the timestamp, and the next-level button after
        /// that.
        /// </summary>
        private RectTransform DetermineResultButtons()
        {
            int dayInSeconds = 86400;
            // Ticks are 100 ns units, so dividing by TicksPerSecond gives whole seconds; the stored
            // "timestamp" is in the same unit. Example: 86,399 seconds since the last completion
            // still counts as under a day.
            long elapsed = (DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond) - Events.GetEvent(eventId).GetProgressLong("timestamp");

            EventItem item = Events.GetEvent(eventId);
            if (GameController.Instance.CurrentLevel >= item.targetValue)
            {
                buttonOk.gameObject.SetActive(true);
                buttonNextLevel.gameObject.SetActive(false);
                return buttonOk;
            }
            else
            {
                buttonOk.gameObject.SetActive(false);
                // ResultCoroutine writes the timestamp just before calling this, so on a normal
                // completion elapsed is near zero. For example, 5 seconds is under 86,400, and the
                // countdown panel is chosen.
                if (elapsed < dayInSeconds)
                {
                    panelNextLevel.gameObject.SetActive(true);
                    buttonNextLevel.gameObject.SetActive(false);
                    return panelNextLevel;
                }
                else
                {
                    panelNextLevel.gameObject.SetActive(false);
                    buttonNextLevel.gameObject.SetActive(true);
                    return buttonNextLevel;
                }
            }
        }

        /// <summary>
        /// Completion sequence, started by OnCompleted.
        /// </summary>
        private IEnumerator ResultCoroutine()
        {
            // Input stays off until the reward panel's scale tween finishes and ClaimReward runs.
            AlbezaController.Instance.DisableInput();

            if (!isUserPropertiesInitialized && Tracker.IsReady)
            {
                Tracker.Instance.UpdateUserProperties();
                isUserPropertiesInitialized = true;
            }

            long currentLevel = GameController.Instance.CurrentLevel;
            EventItem evt = Events.GetEvent(eventId);
            // Progress is updated before any waiting. The timestamp starts the one-day wait that
            // DetermineResultButtons, NextLevelTimerCoroutine and NextLevel each measure against.
            evt.IncrementProgress("level", 1, true);
            evt.SetProgressLong("timestamp", (DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond), false);

            // sleep
            AlbezaController.Instance.DisableInput();
            yield return Wait.For(2f);

            // The fade callback and the thumbnail capture finish at different times. The loop
            // below waits, once per frame, until both flags are set.
            bool isPanelFadeDone = false;
            bool isCaptureDone = false;
            PanelFade.Show(delegate
            {
                isPanelFadeDone = true;

                // clear hint
                DrawController.Instance.ClearHints();

                // capture thumbnail
                if (!string.IsNullOrEmpty(LevelController.Instance.ThumbnailPrefix))
                {
                    // capture thumbnail
                    ThumbnailCapturer.Instance.Capture(delegate (Texture2D texture)
                    {
                        // currentLevel was read before the waits, so the preview is stored under
                        // the completed level.
                        AppController.Instance.SaveLevelPreview(currentLevel, texture, LevelController.Instance.ThumbnailPrefix);
                        isCaptureDone = true;
                    });
                }
                else
                {
                    isCaptureDone = true;
                }
            });

            while (!isPanelFadeDone || !isCaptureDone)
            {
                yield return null;
            }

            PanelFade.Hide();

            // init panels
            panelGame.gameObject.SetActive(false);
            panelResult.gameObject.SetActive(true);

            // clear objects
            AppController.Instance.ClearSpawnedObjects();
            DrawController.Instance.ClearLines();

            // hide level
            LevelController.Instance.gameObject.SetActive(false);

            // determine result action
            RectTransform resultButton = DetermineResultButtons();

            // reset transform
            resultButton.transform.localScale = Vector3.zero;
            // Each element that animates in starts at zero scale.
            panelRewardTitle.localScale = panelReward.localScale = tapToClose.localScale = Vector3.zero;
            // Exactly one reward icon is shown. The amount text is hidden for the grand prize.
            rewardCoin.gameObject.SetActive(rewardType == 0);
            rewardHint.gameObject.SetActive(rewardType == 1);
            rewardGrandPrize.gameObject.SetActive(rewardType == 2);
            rewardText.gameObject.SetActive(rewardType != 2);
            rewardText.text = reward.ToString();

            for (int i = 0; i < animatedTransforms.Length; i++)
            {
                animatedTransforms[i].transform.localScale = Vector3.zero;
            }
            ribbonCompleted.alpha = 0;

            // delay
            yield return Wait.For(0.3f);

            // ribbon
            float startScale = ribbonCompleted.transform.localScale.x;
            // The ribbon shrinks from 3x to its authored scale in 0.3 s while it fades in.
            // Confetti and haptics fire when the scale tween lands.
            ribbonCompleted.transform.localScale = Vector2.one * 3;
            ribbonCompleted.transform.DOScale(startScale, 0.3f).SetEase(Ease.InQuad).OnComplete(delegate
            {
                confetti.SetActive(true);
                AlbezaController.Instance.TriggerTaptic(2f);
            });
            ribbonCompleted.DOFade(1f, 0.2f);

            // delay
            yield return Wait.For(0.1f);
            AudioManager.Instance.Play(soundComplete);

            yield return Wait.For(0.9f);
            panelRewardTitle.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

            yield return Wait.For(0.1f);
            // ClaimReward and re-enabling input happen when this tween ends, about 1.4 s after the
            // ribbon starts.
            panelReward.DOScale(1f, 0.3f).SetEase(Ease.OutBack).OnComplete(delegate
            {
                ClaimReward();
                AlbezaController.Instance.EnableInput();
            });

            yield return Wait.For(0.5f);
            resultButton.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

            // Started for every result type. It stops at once unless the countdown panel is
            // active.
            StartCoroutine(NextLevelTimerCoroutine());

            // The tap-to-close prompt and its overlay appear 1.5 s later, except when the OK
            // button is the result control.
            if (!buttonOk.gameObject.activeSelf)
            {
                yield return Wait.For(1.5f);
                tapToClose.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
                tapToCloseOverlay.gameObject.SetActive(true);
            }

            // others
            yield return Wait.For(0.1f);
            // Only active entries scale in, 0.1 s apart. Inactive ones stay at zero scale.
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
        /// Updates the countdown once per frame while the panel is active in the hierarchy. Once a
        /// day has passed since the timestamp, it swaps in the next-level button, and the loop ends
        /// at its next check.
        /// </summary>
        private IEnumerator NextLevelTimerCoroutine()
        {
            EventItem evt = Events.GetEvent(eventId);
            int durationRequired = 24 * 3600;
            while (panelNextLevel.gameObject.activeInHierarchy)
            {
                long elapsed = (DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond) - evt.GetProgressLong("timestamp");
                if (elapsed >= durationRequired)
                {
                    panelNextLevel.gameObject.SetActive(false);
                    buttonNextLevel.gameObject.SetActive(true);
                }

                StringBuilder builder = new StringBuilder();
                // Clamped at zero, so an overdue wait shows 00:00:00. Example: 3,723 s elapsed
                // leaves 82,677 s, which is 22 h, 57 min and 57 s, shown as 22:57:57.
                long secondsLeft = Convert.ToInt64(Mathf.Max(0f, durationRequired - elapsed));
                long hour = secondsLeft / 3600;
                long minute = (secondsLeft % 3600) / 60;
                long second = secondsLeft % 60;
                // Each field is zero-padded to two digits.
                if (hour < 10)
                {
                    builder.Append("0");
                }
                builder.Append(hour);
                builder.Append(":");
                if (minute < 10)
                {
                    builder.Append("0");
                }
                builder.Append(minute);
                builder.Append(":");
                if (second < 10)
                {
                    builder.Append("0");
                }
                builder.Append(second);

                panelNextLevelTimerText.text = builder.ToString();

                yield return null;
            }
        }

        public void ShowHint()
        {
            // A second hint is refused while one is already shown, unless remote skip mode is 2.
            if (DrawController.Instance.IsHintShown && RemoteVars.Get<int>("skip", "mode") != 2)
            {
                MNPopup popup = new MNPopup(Localization.GetText("hint"), Localization.GetText("no_hint"));
                popup.AddAction(Localization.GetText("ok"), delegate { });
                popup.Show();
                return;
            }

            if (LevelController.Instance.Metadata != null)
            {
                // Payment order: an owned hint first, then coins when hint mode is 0, otherwise a
                // rewarded ad. This matches the precedence UpdateButtonHint uses to pick the
                // visible variant.
                if (AppController.Instance.Hints > 0)
                {
                    AppController.Instance.AddHints(-1, GameController.Instance.CurrentGameClass);
                    ShowHintInternal(0);
                }
                else if (RemoteVars.Get<int>("hint", "mode") == 0)
                {
                    int price = RemoteVars.Get<int>("hint", "price");
                    // Without enough coins, this opens the shop and shows no hint.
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
                    // The prompt counter goes up before the ad plays. The watch counter goes up
                    // only in the success callback.
                    SecurePrefs.AddLong("tracker_hint_push", 1L);
                    AppController.Instance.ShowRewardedAd(() =>
                    {
                        ShowHintInternal(0);
                        SecurePrefs.AddLong("tracker_hint_watch", 1L);
                    }, "game");
                }
            }
            else
            {
                MNPopup popup = new MNPopup(Localization.GetText("error"), Localization.GetText("unknown_error"));
                popup.AddAction(Localization.GetText("ok"), delegate { });
                popup.Show();
            }
        }

        /// <summary>
        /// price is 0 for inventory and ad hints and the coin cost for bought hints. It only feeds
        /// the tracking payload. The tutorial hand is dismissed once a hint is used.
        /// </summary>
        private void ShowHintInternal(int price)
        {
            LogHintEvent(price);
            DrawController.Instance.Hint();
            tutorialHandHint.gameObject.SetActive(false);
        }

        private void LogHintEvent(int price)
        {
            Dictionary<string, object>[] payloads = new Dictionary<string, object>[]
            {
                Tracker.PayloadBasic(),
                AppController.PayloadHint(price),
            };
            Tracker.Instance.Log("player.useHint", payloads);
        }

        private void ClaimReward()
        {
            // Applies the reward chosen in Initialize. Type 2 unlocks and equips the glass, water
            // and pencil cosmetics, then progress is saved for every type.
            if (rewardType == 0)
            {
                AppController.Instance.AddCoins(reward, eventId);
                CurrencyEffectController.Instance.SpawnCoins(reward, panelReward.transform.position, PanelCoins.Instance);
            }
            else if (rewardType == 1)
            {
                AppController.Instance.AddHints(reward, eventId);
                CurrencyEffectController.Instance.SpawnHints(reward, panelReward.transform.position, PanelHints.Instance);
            }
            else if (rewardType == 2)
            {
                Cosmetics.UnlockItem(Cosmetics.Type.Glass, "glass-chicken");
                Cosmetics.UseItem(Cosmetics.Type.Glass, "glass-chicken");

                Cosmetics.UnlockItem(Cosmetics.Type.Water, "water-chicken");
                Cosmetics.UseItem(Cosmetics.Type.Water, "water-chicken");

                Cosmetics.UnlockItem(Cosmetics.Type.Pencil, "pencil-chicken");
                Cosmetics.UseItem(Cosmetics.Type.Pencil, "pencil-chicken");
            }
            
            // save progress
            AlbezaController.Instance.SaveProgress();
        }

        /// <summary>
        /// Resets the retry counter, then goes Home when the event target has been reached.
        /// Otherwise it shows an interstitial and, under the fade, unloads the Game scene, sets the
        /// level one higher and loads Game again additively.
        /// </summary>
        private void ForceNextLevel()
        {
            AlbezaController.Instance.DisableInput();

            // reset counter
            ResetRetryCounter();

            if (GameController.Instance.CurrentLevel >= Events.GetEvent(eventId).targetValue)
            {
                Home();
            }
            else
            {
                AppController.Instance.ShowInterstitialAd();

                PanelFade.Show(delegate
                {
                    AlbezaController.Instance.EnableInput();

                    AppController.Instance.ClearSpawnedObjects();
                    GameController.showHintOnRetry = false;
                    SceneManager.UnloadSceneAsync("Game");
                    GameController.SetGameInfo(GameController.Instance.CurrentGameClass, GameController.Instance.CurrentLevel + 1);
                    SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                });
            }
        }

        /// <summary>
        /// Within a day of the timestamp, advancing needs a rewarded ad. The ad's callback zeroes
        /// the timestamp, so later elapsed checks see the wait as over, and then advances. After a
        /// day, it advances directly.
        /// </summary>
        public void NextLevel()
        {
            EventItem ev = Events.GetEvent(eventId);
            int dayInSeconds = 24 * 3600;
            long elapsed = (DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond) - ev.GetProgressLong("timestamp");

            if (elapsed < dayInSeconds)
            {
                AppController.Instance.ShowRewardedAd(() =>
                {
                    ev.SetProgressLong("timestamp", 0, false);
                    ForceNextLevel();
                }, eventId);
            }
            else
            {
                ForceNextLevel();
            }
        }

        public void Shop()
        {
            AppController.Instance.OpenShop();
        }

        /// <summary>
        /// Counts the retry for the tutorial hand condition before the base class handles it.
        /// </summary>
        public override void Retry()
        {
            retryCount++;
            base.Retry();
        }

        static MNPopup.MNPopupAction popupStartCallback;
        static MNPopup.MNPopupAction popupCancelCallback;
        static System.Action popupCallback;
    }
}

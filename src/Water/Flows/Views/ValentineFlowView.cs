/*
 * Runs the in-level screen and the completion screen of a day-gated event. During play, Update
 * resets an idle timer on touch, refreshes the hint count, keeps one of three hint-button variants
 * visible, shows a countdown near the simulation reset and wiggles the hint button when the player
 * is idle. On completion, ResultCoroutine records event progress and a timestamp, waits for a fade
 * and an optional thumbnail capture, then animates the result panel and grants the reward chosen
 * in Initialize. The stored timestamp gates the next level: for 86400 seconds after a completion,
 * NextLevel requires a rewarded ad, and NextLevelTimerCoroutine counts the wait down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using Albeza;
using TMPro;
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening.Core;

namespace Water.Flows.Views {
    public class ValentineFlowView : BaseFlowView {
        /// <summary>
        /// Static, so it survives scene reloads; Retry increments it, ResetRetryCounter clears it,
        /// and at 2 or more Initialize may show the tutorial hand.
        /// </summary>
        public static int retryCount;
        /// <summary>
        /// Static, so the tracker user-properties update in ResultCoroutine runs at most once for
        /// all instances, and only once the tracker reports ready.
        /// </summary>
        static bool isUserPropertiesInitialized = false;

        /// <summary>
        /// Starts at -1 so the first Update writes the hint count text for any non-negative count.
        /// </summary>
        long lastHints = -1L;
        /// <summary>
        /// Seconds without touch input; Update resets it on a held mouse button and uses it to time
        /// the hint-button wiggle.
        /// </summary>
        float playerIdleDuration;

        /// <summary>
        /// 0 pays reward coins, 1 pays reward hints, 2 grants the cosmetic grand prize; ClaimReward
        /// and ResultCoroutine both branch on it.
        /// </summary>
        int     rewardType;
        int     reward;

        [Header("UI")]
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI hintQuantityText;

        [Header("Panel Game")]
        public RectTransform    panelGame;
        public Button           buttonHint;
        public RectTransform    buttonHintInventory;
        public RectTransform    buttonHintBuy;
        public RectTransform    buttonHintVideo;
        public TextMeshProUGUI  buttonHintPriceText;
        public ButtonWatchAds   buttonHintWatchAds;
        public RectTransform    panelTimer;
        public TextMeshProUGUI  panelTimerText;
        public RectTransform    tutorialHandHint;

        [Header("Panel Result")]
        public RectTransform    panelResult;
        public TextMeshProUGUI  resultTitleText;
        public TextMeshProUGUI  resultLevelText;
        public CanvasGroup      ribbonCompleted;
        public GameObject       confetti;
        public GameObject       confettiReward;
        public RectTransform    panelRewardTitle;
        public RectTransform    panelReward;
        public RectTransform    rewardCoin;
        public RectTransform    rewardHint;
        public TextMeshProUGUI  rewardText;
        public RectTransform    rewardGrandPrize;
        public RectTransform    panelNextLevel;
        public TextMeshProUGUI  panelNextLevelTimerText;
        public RectTransform    buttonNextLevel;
        public RectTransform    buttonOk;
        public RectTransform    tapToClose;
        public RectTransform    tapToCloseOverlay;
        /// <summary>
        /// ResultCoroutine scales all of these to zero, then pops in only the active ones with a
        /// 0.1 second stagger.
        /// </summary>
        public RectTransform[]  animatedTransforms;

        [Header("Sounds")]
        public AudioClip    soundComplete;

        /// <summary>
        /// Key for Events.GetEvent, which holds the "level" and "timestamp" progress values; also
        /// passed as the source when coins or hints are awarded.
        /// </summary>
        public string       eventId;

        /// <summary>
        /// Called by ForceNextLevel, so the retry count starts from zero on each new level.
        /// </summary>
        public static void ResetRetryCounter() {
            retryCount = 0;
        }

        /// <summary>
        /// Shows the game panel, sets both level labels, decides the tutorial hand and picks this
        /// level's reward.
        /// </summary>
        public override void Initialize() {
            panelGame.gameObject.SetActive(true);
            panelResult.gameObject.SetActive(false);

            levelText.text = resultLevelText.text = Localization.GetText("level_title", new Dictionary<string, string> { { "0", GameController.Instance.CurrentLevel.ToString() } });
            // The hand appears from the second retry on, unless showHintOnRetry is set or the
            // level is above the remote "hint"/"hand" limit; with a limit of 5, level 6 never
            // shows it.
            tutorialHandHint.gameObject.SetActive(retryCount >= 2 && !GameController.showHintOnRetry && !(GameController.Instance.CurrentLevel > RemoteVars.Get<int>("hint", "hand")));

            buttonHint.gameObject.SetActive(true);
            UpdateButtonHint();

            // Cleared first so levels outside 1 to 14 pay 0 coins.
            rewardType = 0;
            reward     = 0;

            long currentLevel = GameController.Instance.CurrentLevel;
            // Levels 1 to 13 pay 25 coins with rewardType left at 0; level 14 maps to case 13 and
            // gives the grand prize with reward 0.
            if(currentLevel >= 1 && currentLevel <= 14L) {
                switch(currentLevel - 1) {
                    case 0:
                        reward = 25;
                        break;
                    case 1:
                        reward = 25;
                        break;
                    case 2:
                        reward = 25;
                        break;
                    case 3:
                        reward = 25;
                        break;
                    case 4:
                        reward = 25;
                        break;
                    case 5:
                        reward = 25;
                        break;
                    case 6:
                        reward = 25;
                        break;
                    case 7:
                        reward = 25;
                        break;
                    case 8:
                        reward = 25;
                        break;
                    case 9:
                        reward = 25;
                        break;
                    case 10:
                        reward = 25;
                        break;
                    case 11:
                        reward = 25;
                        break;
                    case 12:
                        reward = 25;
                        break;
                    case 13:
                        rewardType = 2;
                        break;
                }
            }
            
        }

        /// <summary>
        /// Does nothing once the level is completed, so the idle wiggle and timer stop then.
        /// </summary>
        void Update() {
            if(GameController.Instance.IsCompleted) {
                return;
            }

            if(Input.GetMouseButton(0)) {
                playerIdleDuration = 0.0f;
                // Kills any running wiggle so the button is not shaking while the player touches.
                buttonHint.transform.DOKill();
            }

            long currentHints = AppController.Instance.Hints;
            // The text is rewritten only when the hint count changes, not every frame.
            if(lastHints != currentHints) {
                hintQuantityText.text = currentHints.ToString();
                lastHints = currentHints;
            }
            UpdateButtonHint();

            // The countdown shows only while the level is simulating, not finished, and at or
            // under the minimum reset time; CeilToInt makes 2.1 seconds read 3.
            if(GameController.Instance.TimeRemaining <= GameController.Instance.SimulationMinResetDuration && LevelController.Instance.IsSimulated && !LevelController.Instance.IsFinished) {
                panelTimer.gameObject.SetActive(true);
                panelTimerText.text = Mathf.CeilToInt(GameController.Instance.TimeRemaining).ToString();
            }
            else {
                panelTimer.gameObject.SetActive(false);
            }

            // Idle time builds up only when no hint is on screen and the tutorial hand is hidden,
            // since either already points the player somewhere.
            if(!DrawController.Instance.IsHintShown && !GameController.Instance.IsCompleted && !tutorialHandHint.gameObject.activeSelf) {
                playerIdleDuration += Time.deltaTime;

                // After 10 idle seconds a two-punch wiggle plays; subtracting 3 makes it repeat
                // about every 3 seconds instead of every frame, and the IsTweening check stops
                // wiggles stacking. At 10.02 seconds it plays and drops to 7.02.
                if(playerIdleDuration > 10f) {
                    Transform buttonHintTransform = buttonHint.transform;
                    if(!DOTween.IsTweening(buttonHintTransform)) {
                        var sequence = DOTween.Sequence();
                        sequence.Append(buttonHintTransform.DOPunchRotation(Vector3.forward * -10f, 0.1f, 10, 1f));
                        sequence.Append(buttonHintTransform.DOPunchRotation(Vector3.forward * 10f, 0.1f, 10, 1f));
                        sequence.Play();

                        playerIdleDuration -= 3f;
                    }
                }
            }
        }

        /// <summary>
        /// Shows exactly one variant: the inventory icon when hints are owned, the buy price when
        /// remote "hint"/"mode" is 0 and none are owned, and the video button otherwise.
        /// </summary>
        void UpdateButtonHint() {
            if(!buttonHint.gameObject.activeSelf) {
                return;
            }

            bool hasHints  = AppController.Instance.Hints > 0;
            bool canBuy    = RemoteVars.Get<int>("hint", "mode") == 0 && !hasHints;
            bool canWatch  = !canBuy && !hasHints;

            buttonHintInventory.gameObject.SetActive(hasHints);
            buttonHintBuy.gameObject.SetActive(canBuy);
            buttonHintVideo.gameObject.SetActive(canWatch);

            // With hints owned the watch-ads button is forced on, so the button works without an
            // ad being ready.
            buttonHintWatchAds.forceEnabled = hasHints;

            if(tutorialHandHint.gameObject.activeSelf) {
                // Keeps the tutorial hand on the hint button each time this runs.
                tutorialHandHint.transform.position = buttonHint.transform.position;
            }
        }

        public override void OnCompleted() {
            StartCoroutine(ResultCoroutine());
        }

        /// <summary>
        /// Returns the single result control that ResultCoroutine pops in. The final event level
        /// gets only OK; otherwise the day gate picks between the countdown panel and the
        /// next-level button.
        /// </summary>
        RectTransform DetermineResultButtons() {
            int dayInSeconds = 86400;
            // Both sides use the same Ticks-based seconds scale, so only their difference matters.
            long elapsed = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond - Events.GetEvent(eventId).GetProgressLong("timestamp");
            EventItem evt = Events.GetEvent(eventId);
            
            // Reaching the event's targetValue means no further level, so only OK is offered.
            if(GameController.Instance.CurrentLevel >= evt.targetValue) {
                buttonOk.gameObject        .SetActive(true);
                buttonNextLevel.gameObject .SetActive(false);
                return buttonOk;
            }
                
            buttonOk.gameObject.SetActive(false);
            
            // ResultCoroutine writes the timestamp just before calling this, so elapsed is near
            // zero there and the countdown panel is the usual result.
            if(elapsed < dayInSeconds) {
                panelNextLevel.gameObject  .SetActive(true);
                buttonNextLevel.gameObject .SetActive(false);
                return panelNextLevel;
            }
            else {
                panelNextLevel.gameObject  .SetActive(false);
                buttonNextLevel.gameObject .SetActive(true);
                return buttonNextLevel;
            }
        }

        IEnumerator ResultCoroutine() {
            // Make sure the user can't close the result panel
            AlbezaController.Instance.DisableInput();

            // Update user props if ready.
            if(!isUserPropertiesInitialized && Tracker.IsReady) {
                Tracker.Instance.UpdateUserProperties();
                isUserPropertiesInitialized = true;
            }

            // Captured before the waits so the thumbnail is saved under the level just completed.
            long currentLevel = GameController.Instance.CurrentLevel;
            EventItem evt = Events.GetEvent(eventId);
            // Progress and timestamp are written first; the timestamp is what
            // DetermineResultButtons, NextLevelTimerCoroutine and NextLevel measure the day from.
            evt.IncrementProgress("level", 1f, true);
            evt.SetProgressLong("timestamp", DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond, false);

            AlbezaController.Instance.DisableInput();

            yield return Wait.For(2f);

            // Both flags must turn true before the result panel appears: one when the fade has
            // covered the screen, one when the thumbnail is saved.
            bool isPanelFadeDone = false;
            bool isCaptureDone = false;

            PanelFade.Show(delegate () {
                isPanelFadeDone = true;
                DrawController.Instance.ClearHints();
                // Without a thumbnail prefix the capture is skipped and the flag set at once, so
                // the wait loop below still ends.
                if(!string.IsNullOrEmpty(LevelController.Instance.ThumbnailPrefix)) {
                    ThumbnailCapturer.Instance.Capture(delegate (Texture2D texture) {
                        AppController.Instance.SaveLevelPreview(currentLevel, texture, LevelController.Instance.ThumbnailPrefix);
                        isCaptureDone = true;
                    });
                }
                else {
                    isCaptureDone = true;
                }
            });

            while(isPanelFadeDone == false || isCaptureDone == false) {
                yield return null;
            }

            PanelFade.Hide();

            // Panels are swapped and level objects cleared while the fade covers the screen.
            panelGame.gameObject    .SetActive(false);
            panelResult.gameObject  .SetActive(true);

            AppController.Instance.ClearSpawnedObjects();
            DrawController.Instance.ClearLines();
            LevelController.Instance.gameObject.SetActive(false);

            RectTransform resultButton = DetermineResultButtons();

            // reset scale to zero
            resultButton.transform.localScale = Vector3.zero;
            // Everything that pops in later starts at zero scale so the OutBack tweens grow it
            // from nothing.
            panelRewardTitle.localScale = Vector3.zero;
            panelReward.localScale = Vector3.zero;
            tapToClose.localScale = Vector3.zero;

            // Exactly one reward icon is shown per rewardType; the amount text is hidden for the
            // grand prize.
            rewardCoin.gameObject.SetActive(rewardType == 0);
            rewardHint.gameObject.SetActive(rewardType == 1);
            rewardGrandPrize.gameObject.SetActive(rewardType == 2);

            rewardText.gameObject.SetActive(rewardType != 2);
            rewardText.text = reward.ToString();

            for(int i = 0; i < animatedTransforms.Length; ++i) {
                animatedTransforms[i].transform.localScale = Vector3.zero;
            }

            ribbonCompleted.alpha = 0f;

            yield return Wait.For(0.3f);

            // The ribbon starts at three times its set scale and shrinks back over 0.3 seconds,
            // then fires confetti and a haptic pulse.
            float startScale = ribbonCompleted.transform.localScale.x;
            ribbonCompleted.transform.localScale = Vector2.one * 3f;
            ribbonCompleted.transform.DOScale(startScale, 0.3f).SetEase(Ease.InQuad).OnComplete(delegate {
                confetti.SetActive(true);
                AlbezaController.Instance.TriggerTaptic(2f);
            });

            ribbonCompleted.DOFade(1f, 0.2f);

            yield return Wait.For(0.1f);

            AudioManager.Instance.Play(soundComplete);

            yield return Wait.For(0.9f);

            // Animate in the reward title & panel
            panelRewardTitle.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
            yield return Wait.For(0.1f);
            // The reward is granted and input restored only when this panel finishes growing, so
            // the result cannot be closed before the reward is paid.
            panelReward.DOScale(1f, 0.3f).SetEase(Ease.OutBack).OnComplete(delegate {
                ClaimReward();
                AlbezaController.Instance.EnableInput();
            });

            yield return Wait.For(0.5f);

            resultButton.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

            // Runs only while the countdown panel is active; it ends by itself otherwise.
            StartCoroutine(NextLevelTimerCoroutine());

            // The tap-to-close prompt appears only when OK is not the result button, 1.5 seconds
            // later.
            if(!buttonOk.gameObject.activeSelf) {
                yield return Wait.For(1.5f);
                tapToClose.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
                tapToCloseOverlay.gameObject.SetActive(true);
            }

            yield return Wait.For(0.1f);
            for(int i = 0; i < animatedTransforms.Length; ++i) {
                if(animatedTransforms[i].gameObject.activeSelf) {
                    animatedTransforms[i].DOScale(1f, 0.3f).SetEase(Ease.OutBack);
                    yield return Wait.For(0.1f);
                }
            }
        }

        /// <summary>
        /// Updates the countdown text every frame while the panel is visible. Once 86400 seconds
        /// have passed it swaps the panel for the next-level button, and the now-inactive panel
        /// ends the loop on the next check.
        /// </summary>
        IEnumerator NextLevelTimerCoroutine() {
            EventItem evt = Events.GetEvent(eventId);
            int durationRequired = 86400;
            while(panelNextLevel.gameObject.activeInHierarchy) {
                long elapsed = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond - evt.GetProgressLong("timestamp");
                if(elapsed >= durationRequired) {
                    panelNextLevel.gameObject.SetActive(false);
                    buttonNextLevel.gameObject.SetActive(true);
                }
                StringBuilder sb = new StringBuilder();
                // Clamped at zero so the text never shows negative time.
                long secondsLeft = Convert.ToInt64(Mathf.Max(0.0f, durationRequired - elapsed));
                // Formats as zero-padded HH:MM:SS; 3725 seconds left gives 1 hour, 125 % 60...
                // that is 3725 % 3600 = 125, / 60 = 2 minutes, 3725 % 60 = 5 seconds, shown
                // "01:02:05".
                long numH = secondsLeft / 3600;
                long numM = secondsLeft % 3600 / 60;
                long numS = secondsLeft % 60;
                if(numH < 10L) {
                    sb.Append("0");
                }
                sb.Append(numH);
                sb.Append(":");
                if(numM < 10L) {
                    sb.Append("0");
                }
                sb.Append(numM);
                sb.Append(":");
                if(numS < 10L) {
                    sb.Append("0");
                }
                sb.Append(numS);
                panelNextLevelTimerText.text = sb.ToString();
                yield return null;
            }
        }

        /// <summary>
        /// Pays for a hint in order: an owned hint first, then coins when remote "hint"/"mode" is
        /// 0, else a rewarded ad. A hint already on screen gives a popup instead, unless remote
        /// "skip"/"mode" is 2.
        /// </summary>
        public void ShowHint() {
            if(DrawController.Instance.IsHintShown && RemoteVars.Get<int>("skip", "mode") != 2) {
                MNPopup popUp = new MNPopup(Localization.GetText("hint"), Localization.GetText("no_hint"));
                popUp.AddAction(Localization.GetText("ok"), () => { });
                popUp.Show();
                return;
            }

            if(LevelController.Instance.Metadata != null) {
                if(AppController.Instance.Hints > 0L) {
                    AppController.Instance.AddHints(-1L, GameController.Instance.CurrentGameClass);
                    ShowHintInternal(0);
                }
                else if(RemoteVars.Get<int>("hint", "mode") == 0) {
                    int price = RemoteVars.Get<int>("hint", "price");
                    // Too few coins opens the shop without spending or showing a hint.
                    if(AppController.Instance.Coins >= price) {
                        AppController.Instance.AddCoins(-price, "hint", "hint");
                        ShowHintInternal(price);
                    }
                    else {
                        AppController.Instance.OpenShop();
                    }
                }
                else {
                    // The push counter rises before the ad; the watch counter rises only when the
                    // ad callback grants the hint.
                    SecurePrefs.AddLong("tracker_hint_push", 1L);
                    AppController.Instance.ShowRewardedAd(delegate {
                        ShowHintInternal(0);
                        SecurePrefs.AddLong("tracker_hint_watch", 1L);
                    }, "game");
                }
            }
            else {
                MNPopup popUp = new MNPopup(Localization.GetText("error"), Localization.GetText("unknown_error"));
                popUp.AddAction(Localization.GetText("ok"), () => { });
                popUp.Show();
            }
        }

        /// <summary>
        /// The price is 0 for owned and ad hints and the coin price for bought ones; it only feeds
        /// the logged event.
        /// </summary>
        void ShowHintInternal(int price) {
            LogHintEvent(price);
            DrawController.Instance.Hint();

            // Hidden once a hint is used, which also lets Update start counting idle time.
            tutorialHandHint.gameObject.SetActive(false);
        }

        void LogHintEvent(int price) {
            Tracker.Instance.Log("player.useHint", new Dictionary<string, object>[]
                {
                    Tracker.PayloadBasic(),
                    AppController.PayloadHint(price)
                });

            DDNAExtension.TrackHintUsed(GameController.Instance.LevelID, GameController.Instance.LevelID, GameController.Instance.CurrentGameClass);
        }

        /// <summary>
        /// Types 0 and 1 add the amount and spawn a flying-currency effect from the reward panel;
        /// type 2 unlocks and equips the three cupid cosmetics. Progress is saved in every case.
        /// </summary>
        void ClaimReward() {
            if(rewardType == 0) {
                AppController.Instance.AddCoins(reward, eventId);
                CurrencyEffectController.Instance.SpawnCoins(reward, panelReward.transform.position, PanelCoins.Instance);
            }
            else if(rewardType == 1) {
                AppController.Instance.AddHints(reward, eventId);
                CurrencyEffectController.Instance.SpawnHints(reward, panelReward.transform.position, PanelHints.Instance);
            }
            else if(rewardType == 2) {
                Cosmetics.UnlockItem(Cosmetics.Type.Glass, "glass-cupid");
                Cosmetics.UseItem(Cosmetics.Type.Glass, "glass-cupid");

                Cosmetics.UnlockItem(Cosmetics.Type.Water, "water-cupid");
                Cosmetics.UseItem(Cosmetics.Type.Water, "water-cupid");

                Cosmetics.UnlockItem(Cosmetics.Type.Pencil, "pencil-cupid");
                Cosmetics.UseItem(Cosmetics.Type.Pencil, "pencil-cupid");
            }

            AlbezaController.Instance.SaveProgress();
        }

        public override void Retry() {
            // Incremented before base.Retry so the reloaded level's Initialize sees the new count.
            retryCount += 1;
            base.Retry();
        }

        /// <summary>
        /// Moves on at once, with no day check. At the last event level it goes home; otherwise it
        /// shows an interstitial, then reloads the additive "Game" scene at the next level under
        /// the fade.
        /// </summary>
        void ForceNextLevel() {
            AlbezaController.Instance.DisableInput();
            ResetRetryCounter();
            if(GameController.Instance.CurrentLevel >= Events.GetEvent(eventId).targetValue) {
                Home();
            }
            else {
                AppController.Instance.ShowInterstitialAd();
                PanelFade.Show(delegate {
                    AlbezaController.Instance.EnableInput();
                    AppController.Instance.ClearSpawnedObjects();
                    GameController.showHintOnRetry = false;
                    SceneManager.UnloadSceneAsync("Game");
                    // The level is set before the scene loads, so the new scene starts one level
                    // higher.
                    GameController.SetGameInfo(GameController.Instance.CurrentGameClass, GameController.Instance.CurrentLevel + 1L);
                    SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                });
            }
        }

        /// <summary>
        /// Within a day of the last completion the next level costs a rewarded ad; after a day it
        /// opens directly.
        /// </summary>
        public void NextLevel() {
            EventItem ev = Events.GetEvent(eventId);
            int dayInSeconds = 86400;
            long elapsed = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond - ev.GetProgressLong("timestamp");

            if(elapsed < dayInSeconds) {
                AppController.Instance.ShowRewardedAd(delegate {
                    // Force reset & next. Ignore the timestamp check result
                    ev.SetProgressLong("timestamp", 0L, false);
                    ForceNextLevel();
                }, "valentine2019");
            }
            else {
                ForceNextLevel();
            }
        }

        public void Shop() {
            AppController.Instance.OpenShop();
        }
    }
}

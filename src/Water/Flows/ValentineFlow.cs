/*
 * Drives one challenge level: it collects the spawned pipes and glasses, opens every pipe when the
 * simulation starts, and decides each frame whether the level is in progress, completed or failed.
 * While any glass volume changes or any pipe still holds water, it keeps asking GameController to
 * reset the simulation timer. Every failure increments the shared WinterFlowView.retryCount.
 */
using Five;
using System.Collections.Generic;
using UnityEngine;
using Water.Items;
using Water.Flows.Views;

namespace Water.Flows
{
    public class ValentineFlow : BaseFlow
    {
        private List<Pipe> pipes = new List<Pipe>();
        private List<Glass> glasses = new List<Glass>();
        private float[] lastGlassesVolume;
        private bool isAllPipeEmpty;
        private bool isGlassVolumeChanged;

        public ValentineFlow()
        {
        }

        public bool IsAllPipeEmpty
        {
            get { return isAllPipeEmpty; }
        }

        public bool IsGlassVolumeChanged
        {
            get { return isGlassVolumeChanged; }
        }

        public override void OnInitialized()
        {
            base.OnInitialized();
            AppController.Instance.LogPlayChallengeEvent();
        }

        /// <summary>
        /// Items are sorted by their GameObject name. Anything other than "Pipe" or "Glass" is
        /// ignored.
        /// </summary>
        public override void OnItemSpawned(Item item)
        {
            if (item.name == "Pipe")
                pipes.Add(item as Pipe);
            else if (item.name == "Glass")
                glasses.Add(item as Glass);
        }

        /// <summary>
        /// lastGlassesVolume is sized here, so every glass must be spawned before this runs, and
        /// OnUpdate must not run before it. The array starts at 0, so any glass already holding
        /// water counts as changed on the first update.
        /// </summary>
        public override void OnSimulationStarted()
        {
            for (int i = 0; i < pipes.Count; i++)
                pipes[i].Open();
            lastGlassesVolume = new float[glasses.Count];
        }

        public override State OnUpdate()
        {
            // With no glasses, the level stays in Progress indefinitely.
            if (glasses.Count > 0)
            {
                var openGlassCount = 0;
                var isCompleted = true;
                isGlassVolumeChanged = false;
                for (int i = 0; i < glasses.Count; i++)
                {
                    // A glass counts as open while its rigidbody is simulated. If any glass is not
                    // open, the level fails.
                    if (glasses[i].rb.simulated)
                        openGlassCount++;
                    if (!glasses[i].IsSmiling)
                        isCompleted = false;
                    if (lastGlassesVolume[i] != glasses[i].Volume)
                    {
                        lastGlassesVolume[i] = glasses[i].Volume;
                        isGlassVolumeChanged = true;
                        GameController.Instance.TryToResetSimulationTimer();
                    }
                }
                isAllPipeEmpty = true;
                for (int i = 0; i < pipes.Count; i++)
                {
                    if (pipes[i].waterCount > 0)
                    {
                        isAllPipeEmpty = false;
                        GameController.Instance.TryToResetSimulationTimer();
                    }
                }
                // Example: two glasses, both simulated, one not smiling, no water drops left and
                // all pipes empty gives Failed. If a drop still exists, the result stays Progress.
                if (openGlassCount == glasses.Count)
                {
                    if (isCompleted)
                    {
                        return State.Completed;
                    }
                    else if (!isCompleted && WaterDrop.Count == 0 && isAllPipeEmpty)
                    {
                        WinterFlowView.retryCount++;
                        return State.Failed;
                    }
                }
                else
                {
                    // At least one glass has stopped being simulated, so the level fails at once,
                    // whatever the water state.
                    WinterFlowView.retryCount++;
                    return State.Failed;
                }
            }
            return State.Progress;
        }

        public override string GetThumbnailPrefix()
        {
            return string.Empty;
        }

        /// <summary>
        /// Always awards three stars, whatever the result.
        /// </summary>
        public override int GetStarReceived()
        {
            return 3;
        }
    }
}

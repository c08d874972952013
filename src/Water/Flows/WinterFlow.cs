/*
 * Decides win or loss for a level of pipes and glasses. OnItemSpawned sorts spawned items by name
 * into two lists, OnSimulationStarted opens every pipe and sizes the volume snapshot, and OnUpdate
 * then checks each frame whether every glass is smiling. Any change in glass volume or any water
 * left in a pipe resets the simulation timer, and each loss raises WinterFlowView.retryCount.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Water.Flows.Views;
using Water.Items;

namespace Water.Flows
{
    public class WinterFlow : BaseFlow
    {
        /// <summary>
        /// Filled only by OnItemSpawned. Items named neither Pipe nor Glass are ignored.
        /// </summary>
        List<Pipe> pipes = new List<Pipe>();
        List<Glass> glasses = new List<Glass>();
        /// <summary>
        /// Last seen volume of each glass, indexed like glasses and allocated in
        /// OnSimulationStarted. Every entry starts at zero.
        /// </summary>
        float[] lastGlassesVolume;

        public WinterFlow() : base()
        {
        }

        public bool IsAllPipeEmpty
        {
            get
            {
                return isAllPipeEmpty;
            }
        }

        public bool IsGlassVolumeChanged
        {
            get
            {
                return isGlassVolumeChanged;
            }
        }

        public override void OnInitialized()
        {
            base.OnInitialized();

            AppController.Instance.LogPlayChallengeEvent();
        }

        public override void OnItemSpawned(Item item)
        {
            if (item.name == "Pipe")
            {
                pipes.Add(item as Pipe);
            }
            else if (item.name == "Glass")
            {
                glasses.Add(item as Glass);
            }
        }

        public override void OnSimulationStarted()
        {
            for (int i = 0; i < pipes.Count; i++)
            {
                pipes[i].Open();
            }

            lastGlassesVolume = new float[glasses.Count];
        }

        /// <summary>
        /// Recomputed by OnUpdate whenever at least one glass exists, and exposed through the
        /// properties above.
        /// </summary>
        bool isAllPipeEmpty;
        bool isGlassVolumeChanged;

        /// <summary>
        /// With no glasses the level stays in progress. Any glass whose rigidbody is not simulated
        /// fails it at once. Once all glasses are simulated, all of them smiling wins; otherwise
        /// the level fails only when no WaterDrop remains and every pipe is empty, and keeps
        /// running until then.
        /// </summary>
        public override State OnUpdate()
        {
            if (glasses.Count > 0)
            {
                int openGlassCount = 0;
                bool isWinCondition = true;

                isGlassVolumeChanged = false;

                for (int i = 0; i < glasses.Count; i++)
                {
                    if (glasses[i].rb.simulated)
                    {
                        openGlassCount++;
                    }

                    if (!glasses[i].IsSmiling)
                    {
                        isWinCondition = false;
                    }

                    // A change in any glass volume resets the simulation timer, so the level keeps
                    // running while water still moves.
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

                        // A pipe still holding water resets the timer in the same way, once for
                        // each such pipe.
                        GameController.Instance.TryToResetSimulationTimer();
                    }
                }

                if (openGlassCount == glasses.Count)
                {
                    if (isWinCondition)
                    {
                        return State.Completed;
                    }
                    else if (!isWinCondition && WaterDrop.Count == 0 && isAllPipeEmpty)
                    {
                        WinterFlowView.retryCount++;
                        return State.Failed;
                    }
                }
                else
                {
                    WinterFlowView.retryCount++;
                    return State.Failed;
                }
            }

            return State.Progress;
        }

        /// <summary>
        /// Returns an empty prefix.
        /// </summary>
        public override string GetThumbnailPrefix()
        {
            return string.Empty;
        }

        /// <summary>
        /// Fixed at three stars.
        /// </summary>
        public override int GetStarReceived()
        {
            return 3;
        }
    }
}

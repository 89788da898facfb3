/*
 * Completes once DelayedCallController reports that the given number of frames have ended.
 */
using Core;
using Core.AsyncTasks;

namespace Talrora.AsyncTasks
{
    public class WaitForEndOfNFramesAsyncTask : AsyncTask
    {
        private int frames;

        public WaitForEndOfNFramesAsyncTask(int frames) : base(null)
        {
            this.frames = frames;
        }

        public override void StartTask()
        {
            DelayedCallController.WaitForEndOfNFrames(frames, Complete);
        }
    }
}

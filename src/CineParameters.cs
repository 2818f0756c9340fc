using System;

namespace DICOMViewLibrary
{
    /// <summary>
    /// Defines the base cine functionalities
    /// </summary>
    public class CineParameters
    {
        /// <summary>
        /// Frame count fixed at construction. It is used only to derive CurrentLoopTime.
        /// </summary>
        private int _FramesNumber;

        /// <summary>
        /// The cine auto timer periodical interval
        /// </summary>
        public int CurrentFrameInterval;

        private int _CurrentFrameRate;

        /// <summary>
        /// The current cine loop mode
        /// </summary>
        public LoopMode CurrentLoopMode;
        /// <summary>
        /// The cine loop is playing or not
        /// </summary>
        public bool Playing;

        /// <summary>
        /// The cien loop play direction
        /// </summary>
        public CineAction CurrentCineAction;

        /// <summary>
        /// cine frame rate expressed in frames per second
        /// </summary>
        public int CurrentFrameRate
        {
            get
            {
                return _CurrentFrameRate;
            }
            set
            {
                if (value > 0)
                {
                    _CurrentFrameRate = value;
                    // The timer interval targets a rate about 10% above the requested one, so
                    // ticks come a little early. At 25 fps this is 1000 / 27.5 = 36.36, floored to
                    // 36 ms, while CurrentFrameTime is 40 ms.
                    double x = 1000 / (value + (value / 10.0));

                    // se estimeaza noua rata
                    CurrentFrameInterval = (int)Math.Floor(x);
                    CurrentFrameTime = 1000 / (double)value;
                }
                else
                {
                    // Zero or negative rates fall back to 1 fps with a 1000 ms interval.
                    _CurrentFrameRate = 1;
                    CurrentFrameInterval = 1000;
                    CurrentFrameTime = 1000;
                }
                CurrentLoopTime = _FramesNumber * CurrentFrameTime;
            }
        }
        /// <summary>
        /// Cine current loop time
        /// </summary>
        public double CurrentLoopTime
        {
            get;
            set;
        }

        /// <summary>
        /// Cine curent frame time
        /// </summary>
        public double CurrentFrameTime
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor of cine parameters
        /// </summary>
        /// <param name="FramesNumber">Total number of frames in loop</param>
        public CineParameters(int FramesNumber)
        {
            Playing = false;
            CurrentLoopMode = LoopMode.StartOver;

            // The frame count is stored before the rate is set, so CurrentLoopTime holds from
            // construction.
            _FramesNumber = FramesNumber;
            CurrentFrameRate = 1;
            CurrentFrameInterval = 1000;
            CurrentCineAction = CineAction.Next;
        }
    }
}

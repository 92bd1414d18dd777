/*
 * Shows a level sensor's raw frequency and marks it stable or not stable with captions, colours
 * and a pulsing status image. UpdateValue treats the first reading as a reference and counts later
 * readings within 3 of it. Enough close readings switch the view to stable, and any reading
 * further off starts a new count. UpdateConnect resets the count and the view when the connection
 * drops. AnimationLevel starts or stops the pulse, which runs while the level is not stable.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DrameTo.Resource;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Events;


namespace DrameTo.MyElements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyFullTankView : ContentView
    {
        //Первичный фильтр.
        private int countValueFilter;

        private bool _isConnect = true;
        /// <summary>
        /// -1 means there is no reference reading; any other value is the raw frequency that later
        /// readings are compared with.
        /// </summary>
        private int levelValueFilter = -1;
        private const int NUMBER_MEASUREMENTS = 20;
        /// <summary>
        /// A count of 20 means enough close readings; 21 means the stable state is already shown,
        /// so the switch to stable runs only once per run.
        /// </summary>
        private const int NUMBER_MEASUREMENTS_ADD = 21;

        //Анимация.
        private Animation pulseAnimationLevel = new Animation();

        // Цвета.
        private Color colorR = (Color)Application.Current.Resources["ColorFullEmptyNoStable"];
        /// <summary>
        /// Both colours are read from the application resources when the view is built, so these
        /// keys must exist by then.
        /// </summary>
        private Color colorG = (Color)Application.Current.Resources["ColorFullEmptyStable"];

        public EmptyFullTankView()
        {
            InitializeComponent();

            lCaptionLevelFirst1.Text = AGResources.StringInitialReadings1.ToUpper();
            lCaptionLevelFirst2.Text = AGResources.StringOfSensor.ToUpper();
            lCaptionLevelFirst3.Text = AGResources.StringLevelIs.ToUpper();
            lCaptionLevelFirst4.Text = AGResources.StringNotStable.ToUpper();
            lCaptionLevelFirst3.TextColor = colorR;
            lCaptionLevelFirst4.TextColor = colorR;

            // Opacity rises from 0 to 1 in the first half and falls back in the second, giving one
            // pulse per cycle.
            pulseAnimationLevel.Add(0.0, 0.5, new Animation(
            (alpha) => iStatusLevel.Opacity = alpha, 0.0, 1.0, Easing.CubicOut));

            pulseAnimationLevel.Add(0.5, 1.0, new Animation(
            (alpha) => iStatusLevel.Opacity = alpha, 1.0, 0.0, Easing.CubicOut));

            // The view starts in the not-stable state, so the pulse runs from the start.
            AnimationLevel(true);
        }

        internal void UpdateValue(bool isConnect, DeviceLlsParam newparam)
        {
            if (isConnect)
            {
                int val = newparam.rawFreq;

                lTextLevelFirst.Text = val.ToString();

                //Первичный фильтр.
                if (levelValueFilter == -1)
                {
                    // The first reading after a reset only becomes the reference and is not
                    // counted.
                    levelValueFilter = val;
                    countValueFilter = 0;
                    return;
                }

                // Readings are compared with the run's first reading, not the previous one, so
                // slow drift also ends the run. With reference 500, a reading of 503 counts and
                // 504 resets.
                if (Math.Abs(levelValueFilter - val) <= 3)
                {
                    //Считаем N=NUMBER_MEASUREMENTS показаний.
                    if (countValueFilter < NUMBER_MEASUREMENTS)
                    {
                        countValueFilter++;
                        return;
                    }

                    //Анализ показаний.
                    if (countValueFilter < NUMBER_MEASUREMENTS_ADD)
                    {
                        // Reached on the 21st in-range reading after the reference, when the count
                        // is 20; the count then stays at 21 and later in-range readings change
                        // nothing.
                        AnimationLevel(false);

                        lCaptionLevelFirst4.Text = AGResources.StringStable.ToUpper();
                        lCaptionLevelFirst3.TextColor = colorG;
                        lCaptionLevelFirst4.TextColor = colorG;

                        countValueFilter++;
                        return;
                    }
                }
                else
                {
                    // The view is only switched back when a run had begun; the out-of-range
                    // reading becomes the new reference.
                    if (countValueFilter > 0)
                    {
                        AnimationLevel(true);

                        lCaptionLevelFirst4.Text = AGResources.StringNotStable.ToUpper();
                        lCaptionLevelFirst3.TextColor = colorR;
                        lCaptionLevelFirst4.TextColor = colorR;
                    }
                    levelValueFilter = val;
                    countValueFilter = 0;
                }
            }
        }

        internal void UpdateConnect(object sender, UpdateConnectEventArgs e)
        {
            _isConnect = e.IsConnect;
            if (!_isConnect)
            {
                // Clearing the reference makes the next reading after reconnect start a new run.
                levelValueFilter = -1;
                countValueFilter = 0;

                AnimationLevel(true);

                lCaptionLevelFirst4.Text = AGResources.StringNotStable.ToUpper();
                lCaptionLevelFirst3.TextColor = colorR;
                lCaptionLevelFirst4.TextColor = colorR;
            }
        }

        internal void AnimationLevel(bool isStart)
        {
            if (isStart)
            {
                // Checking by animation name makes repeated start or stop calls do nothing.
                if (!iStatusLevel.AnimationIsRunning("loadingIndicatorPulseAnimation"))
                {
                    iStatusLevel.Source = "LlsLevelNotStable.png";
                    // The pulse updates every 10 ms and each cycle lasts 1500 ms; the repeat
                    // callback returns true, so it loops until aborted.
                    pulseAnimationLevel.Commit(iStatusLevel, "loadingIndicatorPulseAnimation", 10, 1500, null, null, () => true);
                }
            }
            else
            {
                if (iStatusLevel.AnimationIsRunning("loadingIndicatorPulseAnimation"))
                {
                    iStatusLevel.Source = "LlsLevelStable.png";
                    iStatusLevel.AbortAnimation("loadingIndicatorPulseAnimation");
                    // Aborting can leave opacity partway through a fade, so it is set back to
                    // fully visible.
                    iStatusLevel.Opacity = 1.0;
                }
            }
        }
    }
}

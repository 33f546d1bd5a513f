/*
 * A 0 to 100 audio level control with a peak marker that a storyboard animates. Setting AudioLevel
 * first passes through AudioLevelValidate, then AudioLevelChanged decides whether the value
 * becomes the new peak and whether to restart the storyboard. When the storyboard completes, the
 * peak resets, so the next level of any size takes over the marker.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;   

namespace LorneDex.WS800.Common.Controls.Audio
{
	public partial class Audio : UserControl
	{
	    public static readonly DependencyProperty _audioLevelProperty = DependencyProperty.Register(
	        "AudioLevel",
	        typeof(int),
	        typeof(Audio),
	        new PropertyMetadata(0, AudioLevelChanged, AudioLevelValidate));

	    private readonly Storyboard storyboard;

	    private bool _animationCompleted;

	    /// <summary>
	    /// Starts at -1 so that any first level, 0 included, passes the check in AudioLevelChanged.
	    /// </summary>
	    private int _peek = -1;

	    public Audio()
		{
			InitializeComponent();
            storyboard = TryFindResource("AudioPeekStoryboard") as Storyboard;
            storyboard.Completed += Storyboard_Completed;
		}

        public int AudioLevel
        {
            get { return (int) GetValue(_audioLevelProperty); }
            set { SetValue(_audioLevelProperty, value); }
        }

        /// <summary>
        /// Registered as the coerce callback: values outside 0 to 100, or a value that is not an
        /// int, become 0, so 150 is stored as 0.
        /// </summary>
        private static object AudioLevelValidate(DependencyObject d, object baseValue)
        {
            var value = baseValue as int?;

            if (value <= 100 && value >= 0) return value;
            else return 0;
        }

        private static void AudioLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) 
        {
            var audio = d as Audio;

            // Once the last animation has finished, any new level becomes the peak, even one lower
            // than before.
            if (audio._animationCompleted)
            {
                audio._peek = (int) e.NewValue;
                audio.BeginAnimation();
                return;
            }

            // While an animation runs, only a level at or above the current peak moves the marker
            // and restarts it; lower levels leave it where it is.
            if ((int) e.NewValue >= audio._peek)
            {
                audio._peek = (int) e.NewValue;
               
                audio.CancelAnimation();
                audio.BeginAnimation();
            }
        }

        private void BeginAnimation()
        {
            var pbHeight = progress.ActualHeight == double.NaN ? 1 : progress.ActualHeight;
            
            var peek = _peek;
            // The marker's bottom margin is the peak's share of the bar height, so a peak of 40 on
            // a bar 200 high gives 80.
            PeekRec.Margin = new Thickness(1, 0, 1, peek * pbHeight / 100);

            _animationCompleted = false;
            storyboard.Begin();
        }

        private void CancelAnimation()
        {
            storyboard.Stop();
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            _animationCompleted = true;
            _peek = -1;
        }
    }
}

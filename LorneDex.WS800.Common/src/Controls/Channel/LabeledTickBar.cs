/*
 * A TickBar that adds numeric labels beside its ticks. It draws the usual ticks, then draws
 * Verdana text next to each tick step, but only when Placement is Right. Inside a template it
 * looks for the track's thumb. It takes the thumb's height off the usable height and shifts the
 * labels by half of it. Label positions follow IsDirectionReversed, so they match the direction in
 * which values grow.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace LorneDex.WS800.Common.Controls.Channel
{
    public class LabeledTickBar : TickBar
    {
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Labels are drawn only for Right; every other placement keeps just the base ticks.
            switch (Placement) {
                case TickBarPlacement.Left:
                case TickBarPlacement.Top:
                    return;
                case TickBarPlacement.Right:
                    break;
                case TickBarPlacement.Bottom:
                default:
                    return;
            }

            var actualSize = new Size(ActualWidth, ActualHeight);
            double halfThumbSizeOffset = 0;

            // Without a templated parent, or without a thumb found, the labels use the full height
            // with no offset.
            if (TemplatedParent != null) {
                var track = FindName("PART_Track") as Track;

                Thumb thumb = null;
                if (track != null) {
                    thumb = track.FindName("Thumb") as Thumb;
                }

                if (thumb != null) {
                    actualSize.Height -= thumb.ActualHeight;
                    halfThumbSizeOffset = thumb.ActualHeight / 2;
                }
            }

            // Tick count spans Minimum to Maximum in TickFrequency steps. For 0 to 100 at 20 that
            // is 6 ticks, reduced to 5 because the loop below is inclusive and no label may pass
            // Maximum.
            var tickCount = (int) ((Maximum - Minimum) / TickFrequency) + 1;

            if (Minimum + TickFrequency * tickCount > Maximum) tickCount--;

            // Pixel spacing between labels; a height of 200 over a range of 0 to 100 at frequency
            // 20 gives 40.
            var tickLength = actualSize.Height * TickFrequency / (Maximum - Minimum);

            for (var i = 0; i <= tickCount; i++) {
                // The text is each tick value rounded to an integer and formatted with en-US
                // culture, so the output does not depend on the machine's locale.
                var ft = new FormattedText(Convert.ToString(Convert.ToInt32(Minimum + TickFrequency * i), 10),
                    new CultureInfo("en-US"),
                    FlowDirection.LeftToRight,
                    new Typeface("Verdana"),
                    8, Fill, 1.25);

                // Reversed puts Minimum at the top and counts downward; otherwise Minimum sits at
                // the bottom. Both are drawn 2 pixels past the right edge and centred on the tick.
                if (IsDirectionReversed)
                    dc.DrawText(ft,
                        new Point(ActualWidth + 2, i * tickLength - ft.Height / 2 + halfThumbSizeOffset));
                else
                    dc.DrawText(ft,
                        new Point(ActualWidth + 2, actualSize.Height - i * tickLength - ft.Height / 2 + halfThumbSizeOffset));
            }
        }
    }
}

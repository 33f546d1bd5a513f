/*
 * Prints a WPF window scaled to fit the page through one shared PrintDialog. Because the dialog is
 * shared, the chosen printer and ticket carry over from one call to the next. Both methods show
 * the dialog and, if the user confirms, follow the same steps: scale the window's layout, lay it
 * out in the imageable area, print it, then restore the old transform and layout. The visual must
 * be a Window. Anything else leads to a NullReferenceException that is caught and logged at Debug
 * level.
 */
using System;
using System.Reflection;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using log4net;

namespace LorneDex.WS800.Common.Printer
{

    public class Printer
    {

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static Printer Instance { get; } = new Printer();

        private readonly PrintDialog _prtDialog;

        private Printer()
        {
            _prtDialog = new PrintDialog
            {
                SelectedPagesEnabled = true,
                UserPageRangeEnabled = true,
                CurrentPageEnabled = true,
            };
            // Set once on the shared ticket. Later choices made in the dialog replace it for
            // subsequent calls.
            _prtDialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
        }

        public void Print(Visual screen, String description)
        {
            try
            {
                Window screenWindow = screen as Window;
                var result = _prtDialog.ShowDialog();
                if (result == true)
                {
                    // These minimums stay on the window after printing.
                    screenWindow.MinHeight = 500;
                    screenWindow.MinWidth = 500;
                    PrintTicket pt = _prtDialog.PrintTicket;
                    PrintCapabilities capabilities = _prtDialog.PrintQueue.GetPrintCapabilities(_prtDialog.PrintTicket);
                    // The smaller of the width and height ratios is used. For example, a 1000×500
                    // window on an 816×1056 page gives 0.816 and 2.112, so 0.816 is used.
                    double scale = pt.PageMediaSize.Width.Value / screenWindow.ActualWidth;
                    double scale2 = pt.PageMediaSize.Height.Value / screenWindow.ActualHeight;
                    double scale3 = scale < scale2 ? scale : scale2;
                    // Kept so the on-screen layout transform can be put back after the print job.
                    Transform t = screenWindow.LayoutTransform;
                    screenWindow.LayoutTransform = new ScaleTransform(scale3, scale3);
                    // ActualWidth and ActualHeight still hold the on-screen size here, because no
                    // layout pass has run since the transform changed. This size is used to
                    // restore the layout afterwards.
                    Size sz = new Size(screenWindow.ActualWidth, screenWindow.ActualHeight);
                    Size sz2 = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
                    // Measuring and arranging at the imageable area's origin applies the scale
                    // transform before PrintVisual captures the window. Without this step the
                    // window would print at its old layout.
                    screenWindow.Measure(sz2);
                    screenWindow.Arrange(new Rect(new Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight), sz2));
                    _prtDialog.PrintVisual(screenWindow, description);
                    screenWindow.LayoutTransform = t;
                    screenWindow.Measure(sz);
                    screenWindow.Arrange(new Rect(new Point(0, 0), sz));

                }
                screenWindow.InvalidateVisual();

            }
            catch (Exception ex)
            {
                logger.Debug(ex);
            }
        }

        /// <summary>
        /// Runs the same steps as Print. It returns true only when the user confirms and no
        /// exception occurs, and false on cancel or failure.
        /// </summary>
        public bool PrintReturnBool(Visual screen, String description)
        {
            bool res = false;
            try
            {
                Window screenWindow = screen as Window;
                var result = _prtDialog.ShowDialog();
                if (result == true)
                {
                    res = true;
                    screenWindow.MinHeight = 500;
                    screenWindow.MinWidth = 500;
                    PrintTicket pt = _prtDialog.PrintTicket;
                    PrintCapabilities capabilities = _prtDialog.PrintQueue.GetPrintCapabilities(_prtDialog.PrintTicket);
                    double scale = pt.PageMediaSize.Width.Value / screenWindow.ActualWidth;
                    double scale2 = pt.PageMediaSize.Height.Value / screenWindow.ActualHeight;
                    double scale3 = scale < scale2 ? scale : scale2;
                    Transform t = screenWindow.LayoutTransform;
                    screenWindow.LayoutTransform = new ScaleTransform(scale3, scale3);
                    Size sz = new Size(screenWindow.ActualWidth, screenWindow.ActualHeight);
                    Size sz2 = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
                    screenWindow.Measure(sz2);
                    screenWindow.Arrange(new Rect(new Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight), sz2));
                    _prtDialog.PrintVisual(screenWindow, "First Fit to Page WPF Print");
                    screenWindow.LayoutTransform = t;
                    screenWindow.Measure(sz);
                    screenWindow.Arrange(new Rect(new Point(0, 0), sz));

                }
                screenWindow.InvalidateVisual();

            }
            catch (Exception ex)
            {
                logger.Debug(ex);
                // An exception thrown after the user has confirmed would leave res true, so it is
                // reset here.
                res = false;
            }
            return res;
        }
    }
}

/*
 * Shows the outcome of a finished OpenTap test run and collects a note from the operator. The
 * constructor maps the given verdict to a message, an icon style and a colour brush looked up from
 * the window's resources. The note is read from the text box only when the button handler runs,
 * and the window then closes. The other handlers drive a custom title bar: command bindings for
 * minimize, maximize, restore and close, and a state-change handler that swaps the maximize and
 * restore buttons.
 */
namespace PDFResultListener_GARRALIA.Gui
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using OpenTap;

    public partial class TestCompletedWindow
    {
        /// <summary>
        /// Keeps its earlier value unless the button handler runs, so closing through the title-bar
        /// close command does not copy the text box.
        /// </summary>
        public string OperatorNote { get; set; }
        public Verdict Verdict { get; }
        public TestCompletedWindow(Verdict verdict)
        {
            // Must run before the switch, because it creates the named elements that the cases
            // write to.
            InitializeComponent();
            Verdict = verdict;

            // Any verdict without a case here keeps the text and icon set in the markup. Fail and
            // Error share the cross icon and error brush and differ only in their message.
            switch (Verdict)
            {
                case Verdict.NotSet:
                    MessageTextBlock.Text = "Test completed";
                    IconContent.Style = FindResource("InfoIcon") as Style;
                    IconContent.Foreground = FindResource("DebugColorBrush") as SolidColorBrush;
                    break;
                case Verdict.Pass:
                    MessageTextBlock.Text = "Test completed successfully";
                    IconContent.Style = FindResource("CircleCheckIcon") as Style;
                    IconContent.Foreground = FindResource("PassColorBrush") as SolidColorBrush;
                    break;
                case Verdict.Fail:
                    MessageTextBlock.Text = "Test failed";
                    IconContent.Style = FindResource("CircleCrossIcon") as Style;
                    IconContent.Foreground = FindResource("ErrorColorBrush") as SolidColorBrush;
                    break;
                case Verdict.Inconclusive:
                    MessageTextBlock.Text = "Test result is inconclusive";
                    IconContent.Style = FindResource("HelpIcon") as Style;
                    IconContent.Foreground = FindResource("DebugColorBrush") as SolidColorBrush;
                    break;
                case Verdict.Aborted:
                    MessageTextBlock.Text = "Test execution is aborted";
                    IconContent.Style = FindResource("WarningIcon") as Style;
                    IconContent.Foreground = FindResource("WarningColorBrush") as SolidColorBrush;
                    break;
                case Verdict.Error:
                    MessageTextBlock.Text = "Test failed with errors";
                    IconContent.Style = FindResource("CircleCrossIcon") as Style;
                    IconContent.Foreground = FindResource("ErrorColorBrush") as SolidColorBrush;
                    break;
            }

        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            OperatorNote = OperatorNoteTextBox.Text;
            Close();
        }

        /// <summary>
        /// Always set to true, so the title-bar commands are never disabled.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void CommandBinding_Executed_Maximize(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void CommandBinding_Executed_Restore(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
        private void MainWindowStateChangeRaised(object sender, System.EventArgs e)
        {
            // Only the maximized state shows Restore; normal and minimized both show Maximize.
            if (WindowState == WindowState.Maximized)
            {
                RestoreButton.Visibility = Visibility.Visible;
                MaximizeButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                RestoreButton.Visibility = Visibility.Collapsed;
                MaximizeButton.Visibility = Visibility.Visible;
            }
        }

    }
}

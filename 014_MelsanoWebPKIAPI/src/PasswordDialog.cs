/*
 * A WPF dialog that asks for a new password twice. Each field is a PasswordBox paired with a
 * TextBox used for show/hide. On every input change, the hidden box is synced, the password is
 * checked against the minimum length and the policy flags, the requirement indicators are updated,
 * and OK is enabled only when every check passes. Unhandled dispatcher exceptions raised while the
 * dialog is open are stored and rethrown by ShowDialogThrowingExceptions. After a true result,
 * PasswordResult holds the chosen password.
 */
using Melsano.WebPki.CommonApi;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Melsano.WebPKI.API
{
    /// <summary>
    /// Interaction logic for PasswordDialog.xaml
    /// </summary>
    public partial class PasswordDialog : Window
    {

        /// <summary>
        /// A flag set. Each requirement is active only when its bits are all present.
        /// </summary>
        private PasswordPolicies policies;
        /// <summary>
        /// When this is zero or less, any length passes and the length panel is hidden.
        /// </summary>
        private int minSize;
        /// <summary>
        /// Holds the confirm field's original background, captured in Window_Initialized and
        /// restored whenever the two entries match.
        /// </summary>
        private Brush backgroundFilled;
        private Exception dispatchException;
        string passwordResult;

        public PasswordDialog(PasswordPolicies policies, int minSize)
        {
            this.policies = policies;
            this.minSize = minSize;
            InitializeComponent();
        }

        public string PasswordResult
        {
            get { return passwordResult; }
            private set { passwordResult = value; }
        }

        /// <summary>
        /// Syncs first so that a value typed into a visible TextBox reaches the PasswordBox before
        /// validation reads it.
        /// </summary>
        private void OnInputChanged(object sender, RoutedEventArgs e)
        {
            SyncInputs(PbPassword, TbPassword);
            SyncInputs(PbConfirm, TbConfirm);
            Validate();
        }

        private void Validate()
        {
            string firstField = GetCurrentValue(PbPassword, TbPassword);
            string confirmField = GetCurrentValue(PbConfirm, TbConfirm);

            bool isValidLength = firstField.Length >= minSize;
            bool isValidConfirm = firstField == confirmField;
            // With LettersAndNumbers required, "abc" fails because "[0-9]" finds no digit, while
            // "abc1" passes.
            bool isValidLettersAndNumbers = validateRequirement(PasswordPolicies.LettersAndNumbers, firstField, "[a-zA-Z]", "[0-9]");
            bool isValidUpperAndLower = validateRequirement(PasswordPolicies.UpperAndLowerCase, firstField, "[a-z]", "[A-Z]");
            // Matches any character that is neither a word character nor whitespace. "a!" passes,
            // but "a_" fails because an underscore counts as a word character.
            bool isValidSpecial = validateRequirement(PasswordPolicies.SpecialCharacters, firstField, @"[^\w\s]");

            
            UpdateState(IconLength, TxtLength, isValidLength);
            UpdateState(IconLettersNumbers, TxtLettersNumbers, isValidLettersAndNumbers);
            UpdateState(IconUpperAndLower, TxtUpperAndLower, isValidUpperAndLower);
            UpdateState(IconSpecial, TxtSpecial, isValidSpecial);
            
           
            // Two empty fields count as matching, so the dialog opens with the normal background.
            if (isValidConfirm) { 
                PbConfirm.Background = backgroundFilled;
                TbConfirm.Background = backgroundFilled;
            } 
            else { 
                PbConfirm.Background = Brushes.LightYellow;
                TbConfirm.Background = Brushes.LightYellow;
            }
            // OK is enabled only when all five checks hold at the same time.
            BtOK.IsEnabled = isValidLength && isValidConfirm && isValidLettersAndNumbers && isValidUpperAndLower && isValidSpecial;
        }
        /// <summary>
        /// Resources are looked up by key, and FindResource throws if a key is not defined.
        /// </summary>
        private void UpdateState(Path icon, TextBlock text, bool isValid)
        {
            if (isValid)
            {
                icon.Data = (Geometry)FindResource("StateOkIcon");
                icon.Fill = (Brush)FindResource("ValidateBrush");
                text.Foreground = (Brush)FindResource("ValidateBrush");
                text.FontWeight = FontWeights.Bold;
            }
            else
            {
                icon.Data = (Geometry)FindResource("StateUnavailableIcon");
                icon.Fill = (Brush)FindResource("PrimaryDarkBrush");
                text.Foreground = (Brush)FindResource("PrimaryDarkBrush");
                text.FontWeight = FontWeights.Normal;
            }
        }

        /// <summary>
        /// Returns true when the policy does not require this flag. Otherwise every expression must
        /// match somewhere in the password, in any order.
        /// </summary>
        private bool validateRequirement(PasswordPolicies requirement, string firstField, params string[] expressions)
        {
            return (this.policies & requirement) != requirement || 
                   expressions.All(expression => Regex.IsMatch(firstField, expression));
        }

        private void TogglePass_Click(object sender, RoutedEventArgs e)
        {
            ToggleVisibility(PbPassword, TbPassword, PathEyePass);
        }

        private void ToggleConfirm_Click(object sender, RoutedEventArgs e)
        {
            ToggleVisibility(PbConfirm, TbConfirm, PathEyeConfirm);
        }

        /// <summary>
        /// The current value is copied into the control about to be shown before the swap, so the
        /// entry survives the toggle, and the caret is placed at the end of the text.
        /// </summary>
        private void ToggleVisibility(PasswordBox passwordBox, TextBox textBox, Path pathEye)
        {
            if (passwordBox.Visibility == Visibility.Visible)
            {
                textBox.Text = passwordBox.Password;
                passwordBox.Visibility = Visibility.Collapsed;
                textBox.Visibility = Visibility.Visible;
                pathEye.Data = (Geometry)FindResource("PasswordEyeOff"); 

                textBox.Focus();
                textBox.CaretIndex = textBox.Text.Length;
            }
            else
            {
                passwordBox.Password = textBox.Text;
                passwordBox.Visibility = Visibility.Visible;
                textBox.Visibility = Visibility.Collapsed;
                pathEye.Data = (Geometry)FindResource("PasswordEye"); 
                
                passwordBox.Focus();
            }
        }
        /// <summary>
        /// Copies only from a visible TextBox to the PasswordBox. The inequality check skips
        /// setting an identical value.
        /// </summary>
        private void SyncInputs(PasswordBox passwordBox, TextBox textBox)
        {
            if (textBox.Visibility == Visibility.Visible && passwordBox.Password != textBox.Text)
                passwordBox.Password = textBox.Text;
        }
        /// <summary>
        /// Reads whichever control is visible, since the hidden one may be stale.
        /// </summary>
        private string GetCurrentValue(PasswordBox passwordBox, TextBox textBox)
        {
            return passwordBox.Visibility == Visibility.Visible ? passwordBox.Password : textBox.Text;
        }

        private void BtOK_Click(object sender, RoutedEventArgs e)
        {
            this.PasswordResult = GetCurrentValue(PbPassword, TbPassword);
            this.DialogResult = true;
            this.Close();
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Marks the exception handled and closes the dialog so that ShowDialog returns and the
        /// caller can rethrow it.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            dispatchException = e.Exception;
            e.Handled = true;
            this.Close();
        }

        /// <summary>
        /// ShowDialog blocks until close. An exception caught meanwhile is wrapped, as the inner
        /// exception, instead of returning a result.
        /// </summary>
        public bool? ShowDialogThrowingExceptions()
        {
            bool? result = ShowDialog();

            if (dispatchException != null)
            {
                throw new WebPkiException("Error while showing the password dialog", dispatchException, ErrorCodes.UNEXPECTED_EXCEPTION);
            }

            return result;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // Captured before Validate runs, since Validate may replace this brush with the
            // mismatch colour.
            backgroundFilled = PbConfirm.Background;
            
            hideDisabledPanel(LengthPanel, minSize <= 0);
            // Each panel is hidden by testing the integer value of the policies against 1, 2 and
            // 4.
            hideDisabledPanel(LettersNumbersPanel, ((int)policies & 1) != 1);
            hideDisabledPanel(UpperAndLowerPanel, ((int)policies & 2) != 2);
            hideDisabledPanel(SpecialPanel, ((int)policies & 4) != 4);

            DialogTitle.Text = Melsano.WebPKI.API.Language.GetString(Messages.SetPfxPassword);
            LabelPassword.Content = Melsano.WebPKI.API.Language.GetString(Messages.Password);
            LabelConfirm.Content = Melsano.WebPKI.API.Language.GetString(Messages.Confirm);
            TxtLength.Text = Melsano.WebPKI.API.Language.GetString(Messages.PasswordMinSize, minSize);
            TxtLettersNumbers.Text = Melsano.WebPKI.API.Language.GetString(Messages.LettersAndNumbers);
            TxtUpperAndLower.Text = Melsano.WebPKI.API.Language.GetString(Messages.UpperAndLowerCase);
            TxtSpecial.Text = Melsano.WebPKI.API.Language.GetString(Messages.SpecialCharacters);


            // The handler is attached to the shared dispatcher, so it also catches exceptions from
            // other windows on this thread until the dialog closes.
            this.Dispatcher.UnhandledException +=
                new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
            // Detaches the handler when the window closes, so later exceptions on the dispatcher
            // are not caught here.
            this.Closed += (s, args) => this.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;

            // Clearing both fields and validating sets the indicators and the OK button for empty
            // input at start.
            PbPassword.Password = string.Empty;
            PbConfirm.Password = string.Empty;
            Validate();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (!this.DialogResult.HasValue)
            {
                this.DialogResult = false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Util.ActivateWindow(this);
        }
        /// <summary>
        /// Only collapses a panel and never makes one visible again.
        /// </summary>
        private void hideDisabledPanel(StackPanel panel, bool isDisabled)
        {
            if (isDisabled)
            {
                panel.Visibility = Visibility.Collapsed;
            }
        }
    }
}

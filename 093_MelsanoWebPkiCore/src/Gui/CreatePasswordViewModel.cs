/*
 * Backs the password creation dialog. Every change to Password or RepeatPassword reruns
 * UpdatePasswordStatus, which checks the password against each rule enabled in the policies flags
 * and against the minimum length. It sets one indicator property per rule, and it enables the OK
 * button only when all enabled rules hold and both entries match. getSatisfyingPolicies does the
 * rule matching with regular expressions.
 */
using Avalonia.Media;
using Melsano.WebPki.CommonApi;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Melsano.WebPkiCore.Gui
{
    public class CreatePasswordViewModel : BaseGuiViewModel
    {
        public string Title { get; set; }

        /// <summary>
        /// Zero or less turns the length rule off.
        /// </summary>
        private readonly int passwordMinLength;

        private readonly PasswordPolicies policies;

        private string password;

        public string Password
        {
            get => password;
            set
            {
                // The status is recomputed after every set, even when the value is unchanged.
                RaiseAndSetIfChanged(ref password, value, nameof(Password));
                UpdatePasswordStatus();
            }
        }

        private string repeatPassword;

        public string RepeatPassword
        {
            get => repeatPassword;
            set
            {
                RaiseAndSetIfChanged(ref repeatPassword, value, nameof(RepeatPassword));
                UpdatePasswordStatus();
            }
        }

        /// <summary>
        /// Localized template with the minimum length filled into its placeholder.
        /// </summary>
        public string PasswordMinLengthText
        {
            get { return string.Format(Localization.GetString(Localization.Messages.PasswordMinLength), passwordMinLength); }
        }

        private bool hasLettersAndNumbers;

        public bool HasLettersAndNumbers
        {
            get => hasLettersAndNumbers;
            set => RaiseAndSetIfChanged(ref hasLettersAndNumbers, value, nameof(HasLettersAndNumbers));
        }

        private bool hasUpperAndLowerCase;

        public bool HasUpperAndLowerCase
        {
            get => hasUpperAndLowerCase;
            set => RaiseAndSetIfChanged(ref hasUpperAndLowerCase, value, nameof(HasUpperAndLowerCase));
        }

        private bool hasSpecialCharacters;

        public bool HasSpecialCharacters
        {
            get => hasSpecialCharacters;
            set => RaiseAndSetIfChanged(ref hasSpecialCharacters, value, nameof(HasSpecialCharacters));
        }

        private bool hasMinLength;

        public bool HasMinLength
        {
            get => hasMinLength;
            set => RaiseAndSetIfChanged(ref hasMinLength, value, nameof(HasMinLength));
        }

        private bool repeatPasswordMismatch;

        public bool RepeatPasswordMismatch
        {
            get => repeatPasswordMismatch;
            set
            {
                RaiseAndSetIfChanged(ref repeatPasswordMismatch, value, nameof(RepeatPasswordMismatch));
                // Tints the repeat field light red on a mismatch and white otherwise; the brush is
                // parsed again on each set.
                RepeatPasswordBackground = repeatPasswordMismatch ? SolidColorBrush.Parse("#FFD1D1") : SolidColorBrush.Parse("#FFFFFF");
            }
        }

        private IBrush repeatPasswordBackground;

        public IBrush RepeatPasswordBackground
        {
            get => repeatPasswordBackground;
            set => RaiseAndSetIfChanged(ref repeatPasswordBackground, value, nameof(RepeatPasswordBackground));
        }

        private bool isOkButtonEnabled;

        public bool IsOkButtonEnabled
        {
            get => isOkButtonEnabled;
            set => RaiseAndSetIfChanged(ref isOkButtonEnabled, value, nameof(IsOkButtonEnabled));
        }

        public CreatePasswordViewModel(string title, int passwordMinLength, PasswordPolicies policies)
        {
            this.passwordMinLength = passwordMinLength;
            this.policies = policies;
            Title = title;
        }

        public void UpdatePasswordStatus()
        {
            // Only enabled rules add a result, so a disabled rule never blocks OK; its indicator
            // simply keeps its last value.
            var tests = new List<bool>();
            var satisfied = false;
            var satisfyingPolicies = getSatisfyingPolicies();

            if (policies.HasFlag(PasswordPolicies.LettersAndNumbers))
            {
                satisfied = satisfyingPolicies.HasFlag(PasswordPolicies.LettersAndNumbers);
                HasLettersAndNumbers = satisfied;
                tests.Add(satisfied);
            }

            if (policies.HasFlag(PasswordPolicies.UpperAndLowerCase))
            {
                satisfied = satisfyingPolicies.HasFlag(PasswordPolicies.UpperAndLowerCase);
                HasUpperAndLowerCase = satisfied;
                tests.Add(satisfied);
            }

            if (policies.HasFlag(PasswordPolicies.SpecialCharacters))
            {
                satisfied = satisfyingPolicies.HasFlag(PasswordPolicies.SpecialCharacters);
                HasSpecialCharacters = satisfied;
                tests.Add(satisfied);
            }

            if (passwordMinLength > 0)
            {
                // Requires Password to be non-null whenever a minimum length is set; the window
                // sets it to empty before any check runs.
                satisfied = Password.Length >= passwordMinLength;
                HasMinLength = satisfied;
                tests.Add(satisfied);
            }

            // The match test is always added, so OK needs equal entries even with no policies.
            // With LettersAndNumbers and minimum length 8, "abc12345" entered twice gives true,
            // true, true and enables OK; a repeat of "abc1234" adds false and disables it.
            satisfied = Password == RepeatPassword;
            RepeatPasswordMismatch = !satisfied;
            tests.Add(satisfied);

            if (tests.TrueForAll(v => v))
            {
                IsOkButtonEnabled = true;
                return;
            }

            IsOkButtonEnabled = false;
        }

        /// <summary>
        /// Returns the flags of every rule the password meets, enabled or not; a null password is
        /// treated as empty and meets none.
        /// </summary>
        private PasswordPolicies getSatisfyingPolicies()
        {
            var policies = 0;
            var password = Password ?? string.Empty;

            if (Regex.Match(password, "[a-zA-Z]").Success && Regex.Match(password, "[0-9]").Success)
            {
                policies |= (int)PasswordPolicies.LettersAndNumbers;
            }
            if (Regex.Match(password, "[a-z]").Success && Regex.Match(password, "[A-Z]").Success)
            {
                policies |= (int)PasswordPolicies.UpperAndLowerCase;
            }
            // Any character outside the listed class of ASCII letters, digits and a few
            // punctuation marks counts as special, so "abc@1" or "a b" sets the flag while
            // "Abc123" does not.
            policies |= Regex.Match(password, "[^a-zA-Z0-9-'_]").Success ? (int)PasswordPolicies.SpecialCharacters : 0;

            return (PasswordPolicies)policies;
        }
    }
}

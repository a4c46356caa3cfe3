using System;
using System.Collections.Generic;
using RV = Net.Pkcs11Interop.Common.CKR;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// Login provider that uses the console for entering the PKCS#11 token PIN.
    /// </summary>
    public class ConsoleLoginProvider : IPkcs11LoginProvider
    {
        /// <summary>
        /// Character to use while asking for the PIN. If null, characters will not be shown.
        /// </summary>
        public char? PinMask { get; set; }

        /// <summary>
        /// Indicates if the PINs should be cached after being entered. Defaults to true.
        /// </summary>
        public bool CachePin { get; set; }

        /// <summary>
        /// Header message to be displayed at the top of the console while entering the PIN.
        /// </summary>
        public string HeaderMessage { get; set; } = "-----------------------------------\n Console Login Provider           |\n-----------------------------------";

        /// <summary>
        /// Message shown before the user starts typing the PIN.
        /// </summary>
        public string EnterPinMessage { get; set; } = ">>> Enter your PIN for token ";

        /// <summary>
        /// Message shown when a wrong PIN was entered.
        /// </summary>
        public string IncorrectPinMessage { get; set; } = "!!! Wrong PIN ";

        /// <summary>
        /// Printed when the token reports the user PIN as locked, just before Login returns without
        /// logging in.
        /// </summary>
        public string TokenLockedMessage { get; set; } = "!!! Your token is LOCKED       ";

        public string LastTryMessage { get; set; } = "!!! This is your LAST CHANCE before blocking your token. Be wise";

        public string SuccessMessage { get; set; } = ">>> PIN OK\n-----------------------------------";

        /// <summary>
        /// Entered PINs are cached by token serial number, so a token is matched by its serial, not
        /// its label.
        /// </summary>
        private Dictionary<string, string> memoryPinCache;

        public ConsoleLoginProvider()
        {
            memoryPinCache = new Dictionary<string, string>();
            // PINs are cached unless the caller turns caching off.
            CachePin = true;
        }

        /// <summary>
        /// Login implementation for the console login.
        /// </summary>
        /// <param name="updateTokenInfo">Operation for updating token info (if the operation fail with token locked)</param>
        /// <param name="executeLogin">The operation that executes the login into the given token.</param>
        public void Login(Func<Pkcs11TokenInfo> updateTokenInfo, Func<string, LoginResult> executeLogin)
        {
            // Initialize the fail stack trace counter
            int failStackTrace = 0;
            // rv starts as zero and is never changed below, so the CKR_PIN_INCORRECT test never
            // matches.
            RV rv = 0;

            var tokenInfo = updateTokenInfo();

            // Tries the cached PIN once without prompting. If it fails, the user is asked as
            // usual, and the PIN entered then replaces it.
            if (CachePin && memoryPinCache.ContainsKey(tokenInfo.SerialNumber))
            {
                if (executeLogin(memoryPinCache[tokenInfo.SerialNumber]).Success)
                {
                    return;
                }
            }

            while (true)
            {
                // Token info is read again on each attempt so the retry counters and lock state
                // stay current.
                tokenInfo = updateTokenInfo();

                // Show the header message
                Console.WriteLine(HeaderMessage);

                // Ask the user to enter the user token PIN
                Console.WriteLine(EnterPinMessage + tokenInfo.Label);

                // Login returns without an exception while the token is locked, so the caller must
                // check whether the login actually happened.
                if (tokenInfo.UserPinLocked)
                {
                    // Show the error message
                    Console.WriteLine(TokenLockedMessage);
                    // Waits for a key press so the user can read the message.
                    Console.ReadKey();
                    return;
                }
                else
                {
                    // Now check if the user is in some bad situation
                    if (tokenInfo.UserPinFinalTry)
                    {
                        // Show the error message
                        Console.WriteLine(LastTryMessage);
                    }
                    else if (tokenInfo.UserPinCountLow || rv == RV.CKR_PIN_INCORRECT)
                    {
                        // Show the error message
                        Console.WriteLine(IncorrectPinMessage + (++failStackTrace));
                    }
                    else
                    {
                        Console.WriteLine();
                    }
                }
                // The PIN is read with echo off; with no PinMask set, nothing at all is shown as
                // the user types.
                string pin = readPin();

                // Log in with the entered PIN
                if (executeLogin(pin).Success)
                {
                    Console.WriteLine();
                    Console.WriteLine(SuccessMessage);
                    if (CachePin)
                    {
                        // Only a PIN that worked is cached, under this token's serial number.
                        memoryPinCache[tokenInfo.SerialNumber] = pin;
                    }
                    break;
                }
                else
                {
                    // clear the console and go back
                    clearConsole();
                }
            }
        }

        private string readPin()
        {
            string pin = string.Empty;

            ConsoleKeyInfo key;
            while (true)
            {
                // Reads keys without echo; the mask character is written by hand below.
                key = Console.ReadKey(true);
                if (key.Key == ConsoleKey.Enter)
                {
                    break;
                }
                if (key.Key == ConsoleKey.Backspace)
                {
                    // A backspace with an empty PIN is ignored, so the cursor never moves back
                    // over the prompt.
                    if (pin.Length > 0)
                    {
                        pin = pin.Remove(pin.Length - 1);
                        if (PinMask != null)
                        {
                            // Moves back, writes a blank over the mask character, then moves back
                            // again.
                            Console.Write("\b \b");
                        }
                    }
                }
                else
                {
                    // Any key other than Enter or Backspace adds its character, including control
                    // keys.
                    pin += key.KeyChar;
                    if (PinMask != null)
                    {
                        Console.Write(PinMask.Value);
                    }
                }
            }
            return pin;
        }

        private void clearConsole()
        {
            var count = linesCount();
            var top = Console.CursorTop;

            // Blanks count + 1 lines, ending on the cursor line; for example, with 5 message lines
            // it clears from top - 5 to top.
            for (int n = count; n >= 0; n--)
            {
                Console.SetCursorPosition(0, top - n);
                Console.Write(new string(' ', Console.WindowWidth));
            }
            // Leaves the cursor at the start of the first cleared line.
            Console.SetCursorPosition(0, top - count);
        }

        private int linesCount()
        {
            // Counts lines by splitting on '\n', so "a\nb\nc" counts 3 and a message with no
            // newline counts 1.
            return 0
                + HeaderMessage.Split(new char[] { '\n' }).Length
                + EnterPinMessage.Split(new char[] { '\n' }).Length
                + IncorrectPinMessage.Split(new char[] { '\n' }).Length;
        }
    }
}

using System;
using System.Linq;

namespace ClassControl.Domain.Mock
{
    /// <summary>
    /// Contains constants and helper methods for mock error testing.
    /// </summary>
    public static class MockErrorConstants
    {
        /// <summary>
        /// Array of keywords that can trigger demo errors for testing purposes.
        /// </summary>
        private static readonly string[] ErrorTriggerPasswords = { "wrong", "error", "invalid" };

        /// <summary>
        /// Error message used when mock classes are not found.
        /// </summary>
        public const string ClassNotFoundError = "The class does not exist.";

        /// <summary>
        /// Determines if the given password contains any demo error trigger keywords.
        /// </summary>
        /// <param name="password">The password to check for error trigger keywords.</param>
        /// <returns>True if the password contains any demo error keyword, false otherwise.</returns>
        public static bool ShouldReturnDemoError(string password)
        {
            // A null or empty password never triggers the demo error.
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            // The whole lowercased password must equal a keyword, so "WRONG" triggers the error
            // but "wrong1" does not.
            return ErrorTriggerPasswords.Contains(password.ToLower());
        }
    }
}

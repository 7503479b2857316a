namespace Rennonex.Localization.LicenseWindow
{
    /// <summary>English texts of the licence window.</summary>
    public static class Strings
    {
        /// <summary>
        /// These are constants, so they stay English whatever language is set.
        /// </summary>
        public const string ActivateProSubscription = "I already have a Product Key";
        public const string ActivateTrialTitleText = "Enter the activation code usually included in the email you will receive upon completing the form above.";
        public const string CannotRequestTrial = "The trial cannot be requested right now. Please try again later.";
        public const string Code = "Code:";
        public const string EnterTheProductKey = "Enter the product key";
        public const string EvaluateProSubscription = "TRIAL: Evaluate the new subscription";
        public const string FailedToStartTheTrial = "Failed to start the trial";
        public const string IAlreadyHaveTrialCode = "I already have a trial code.";
        public const string IncorrectProductKey = "The product key is not in the form XXXX-XXXX-XXXX-XXXX.";
        public const string MakeSureNameAndEmailAreValid = "Make sure name and email are valid!";
        public const string Name = "Name:";
        public const string NameIsEmpty = "Enter your name.";
        /// <summary>
        /// The 60 here is only text. Changing the allowed name length means editing this string
        /// too.
        /// </summary>
        public const string NameIsTooBig = "The name must not be longer than 60 characters.";
        public const string Next = "Next >";
        /// <summary>
        /// {0} is the address the user entered; fill it with string.Format.
        /// </summary>
        public const string NotAValidEmail = "\"{0}\" is not a valid email address.";
        public const string ProOnlyGetTheTrial = "This feature is available in the Pro version only. Get the free trial to use it.";
        public const string PurchaseProSubscription = "PURCHASE: Activate Pro subscription";
        public const string ResendActivationCode = "Resend Code";
        public const string ThisEmailHasBeenUsed = "This email has already been used for a trial.";
        public const string TrialActivated = "The trial is activated. Enjoy the Pro features!";
        /// <summary>
        /// {0} is the number of trial days left; fill it with string.Format.
        /// </summary>
        public const string TrialActivated_DaysLeft = "Trial activated: {0} days left";
        public const string TrialHasExpired = "Trial expired";
        public const string TrialRequestsExceeded = "The number of trial requests has been exceeded.";
        public const string ValidationCodeIsTooShort = "The activation code is too short.";
        public const string WrongActivationCode = "The activation code is wrong.";
    }
}

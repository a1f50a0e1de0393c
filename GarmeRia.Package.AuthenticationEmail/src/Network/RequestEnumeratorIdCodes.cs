namespace GarmeRia.Package.AuthenticationEmail.Network
{
    /// <summary>
    /// The codes of the e-mail check (<see cref="RequestEnumeratorIdCheck"/>), with the server's numbers.
    /// </summary>
    public enum RequestEnumeratorIdCodes
    {
        Success = 0,
        UserFound = 1,
        UserDoesNotHaveAccess = 2,
        UserExistsButNotInvited = 3,
        UserNotFound = 4,
        UserInactive = 5,
        UserBlocked = 6,
        /// <summary>
        /// The names the start-up account check uses, joined to the codes that mean the same.
        /// </summary>
        InSystemAndValid = UserFound,
        InSystemAndInactive = UserInactive,
        Blacklisted = UserBlocked,
        /// <summary>
        /// Codes the start-up account check accepts as valid; the server does not send them.
        /// </summary>
        InSystemAndCheckiFiltersAreValid = 7,
        InSystemAndCheckIfEnumeratorTypeUpdated = 8,
        HasActiveSurvey = 9
    }
}

/*
 * Message templates for string.Format: the log lines that activities write while running, and the
 * texts of their errors. Being constants, they are copied at build time into every assembly that
 * uses them, so a changed text reaches callers only when those are rebuilt.
 */
namespace AutoMate.Resources.Plugins.ActiveDirectory
{
    /// <summary>
    /// The plug-in's strings: log lines of the activities and error messages
    /// </summary>
    public static class R
    {
        public const string ActivityRunningADCreateUser = "Creating user '{0}'.";
        public const string ActivityRunningADCreateGroup = "Creating group '{0}'.";
        /// <summary>
        /// Formatting with Sales and OrganizationalUnit gives "Creating object 'Sales' of type
        /// OrganizationalUnit."
        /// </summary>
        public const string ActivityRunningADCreateObject = "Creating object '{0}' of type {1}.";
        public const string ActivityRunningADModifyUser = "Running '{0}' on user '{1}'.";
        public const string ActivityRunningADModifyGroup = "Running '{0}' on group '{1}'.";
        public const string ActivityRunningADObjectExist = "Checking whether object '{0}' of type {1} exists.";
        public const string ActivityRunningADDeleteObject = "Deleting object '{0}'.";
        public const string ActivityRunningADMoveObject = "Moving object '{0}' to '{1}'.";
        public const string ActivityRunningADRenameObject = "Renaming object '{0}' to '{1}'.";
        /// <summary>
        /// The placeholders are out of order: arguments go as object, property, variable, even
        /// though the text names the property first.
        /// </summary>
        public const string ActivityRunningADGetObjectProperty = "Getting property '{1}' of object '{0}' into variable '{2}'.";
        public const string ActivityRunningADSetObjectProperty = "Setting property '{1}' of object '{0}' to '{2}'.";
        /// <summary>
        /// In this template the dataset is the first argument and the object the second.
        /// </summary>
        public const string ActivityRunningADGetObjectDataset = "Getting the properties into dataset '{0}' of object '{1}'.";
        public const string ActivityRunningADGetGroupMembers = "Getting the members of group '{0}' into dataset '{1}'.";
        public const string ActivityRunningADGetObjectPath = "Getting the path of object '{0}' of type {1} into variable '{2}'.";
        public const string ActivityRunningADListObjectPath = "Listing the paths of the objects found into dataset '{0}'.";

        public const string LDAPInvalid = "The LDAP path '{0}' is invalid.";
        /// <summary>
        /// These two texts take no arguments.
        /// </summary>
        public const string ErrorUnAuthorized = "Logon failure: unknown user name or bad password.";
        public const string ErrorAccessDenied = "Access is denied.";
        public const string ErrorADObjectDoesNotExist_f = "The object '{0}' does not exist.";
        public const string ErrorADObjectAlreadyExist_f = "The object '{0}' already exists.";
        public const string ErrorInvalidFilter_f = "The search filter '{0}' is invalid.";
        public const string ErrorActiveDirectoryFailed_f = "Active Directory failed: {0}";
    }
}

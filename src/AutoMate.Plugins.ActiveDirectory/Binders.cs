/*
 * Each activity's settings are read by XmlSerializer from a step file whose root element carries
 * the class name, such as <CreateUserBinder>. Every binder extends the shared base with the fields
 * of one activity. Initializers such as the timeout of 30 and the Global scope stay in force when
 * the file has no element for them, because the serializer assigns only what it finds.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using AutoMate.Plugins.ActiveDirectory.Actions;

namespace AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory
{
    /// <summary>
    /// The settings every activity of the plug-in has: the object's LDAP path and how to sign in
    /// </summary>
    public abstract class ActiveDirectoryBinder
    {
        public string RLDAPPath { get; set; }
        /// <summary>
        /// This is a flags enumeration from System.DirectoryServices; XmlSerializer writes and
        /// reads it as member names separated by spaces.
        /// </summary>
        public AuthenticationTypes AuthType { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
    }

    /// <summary>
    /// Adds nothing to the base, because deleting needs only the path and the sign-in.
    /// </summary>
    public class DeleteObjectBinder : ActiveDirectoryBinder { }

    public class MoveObjectBinder : ActiveDirectoryBinder
    {
        public string RNewLDAPPath { get; set; }
    }

    public class RenameObjectBinder : ActiveDirectoryBinder
    {
        public string RName { get; set; }
    }

    public class GetObjectPropertyBinder : ActiveDirectoryBinder
    {
        public string RName { get; set; }
        public string RResultVariable { get; set; }
    }

    public class SetObjectPropertyBinder : ActiveDirectoryBinder
    {
        public string RPropertyName { get; set; }
        public string RPropertyValue { get; set; }
    }

    public class GetObjectDatasetBinder : ActiveDirectoryBinder
    {
        public string RDataset { get; set; }
    }

    /// <summary>
    /// Each binder's class name must be unique in the assembly, since the host resolves the root
    /// element with Single.
    /// </summary>
    public class GetGroupMemberBinder : ActiveDirectoryBinder
    {
        public string RDataset { get; set; }
    }

    public class GetObjectPathBinder : ActiveDirectoryBinder
    {
        public string RName { get; set; }
        /// <summary>
        /// Enum properties are serialized by member name, so renaming an ObjectType member stops
        /// existing step files from loading.
        /// </summary>
        public ObjectType ObjectTypeMode { get; set; }
        public string RResultVariable { get; set; }
    }

    public class ObjectExistBinder : ActiveDirectoryBinder
    {
        public string RName { get; set; }
        public ObjectType ObjectType { get; set; }
    }

    public class ListObjectPathBinder : ActiveDirectoryBinder
    {
        public QueryType QueryMode { get; set; }
        public ObjectType ObjectTypeMode { get; set; }
        public string RFilter { get; set; }
        public string RCustomFilter { get; set; }
        public string RQuery { get; set; }
        /// <summary>
        /// Stays 30 when the element is missing; a value given in the file replaces it, 0 included.
        /// </summary>
        public int RTimeout { get; set; } = 30;
        public string RParamDataset { get; set; }
    }

    public class CreateObjectBinder : ActiveDirectoryBinder
    {
        public string RName { get; set; }
        public ObjectSlimType ObjectSlimType { get; set; }
    }

    public class CreateGroupBinder : ActiveDirectoryBinder
    {
        public string RName { get; set; }
        public string Display { get; set; }
        public string Description { get; set; }
        public GroupType GroupType { get; set; }
        /// <summary>
        /// Global unless the file names another scope.
        /// </summary>
        public GroupScope GroupScope { get; set; } = GroupScope.Global;
    }

    public class CreateUserBinder : ActiveDirectoryBinder
    {
        public string FirstName { get; set; }
        public string Initials { get; set; }
        public string LastName { get; set; }
        public string RFullName { get; set; }
        public string RUserLogon { get; set; }
        public string RUserPreLogon { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// XmlSerializer reads these booleans as xsd:boolean, so the file must say true, false, 1
        /// or 0.
        /// </summary>
        public bool IsMustChangePwd { get; set; }
        public bool IsCanNotChangePwd { get; set; }
        public bool IsPwdNeverExpires { get; set; }
        public bool IsAccountDisable { get; set; }
        public string TemplatePath { get; set; }
        public bool IsCopyTemplateOU { get; set; }
        public bool IsCopyTemplateSecPerm { get; set; }
    }

    public class ModifyUserBinder : ActiveDirectoryBinder
    {
        public UserAction UserAction { get; set; }
        public string RName { get; set; }
        public string ResetPassword { get; set; }
    }

    public class ModifyGroupBinder : ActiveDirectoryBinder
    {
        public GroupAction GroupAction { get; set; }
        public string Name { get; set; }
        public string CommonName { get; set; }
        /// <summary>
        /// Created up front, so a file with no UserAttribute element still yields an empty list
        /// rather than null.
        /// </summary>
        public List<UserAttributeItem> UserAttribute { get; set; } = new List<UserAttributeItem>();
    }

    /// <summary>
    /// One user of ModifyGroup's list, by its LDAP path
    /// </summary>
    public class UserAttributeItem
    {
        public string Ldap { get; set; }
    }
}

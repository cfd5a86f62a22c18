/*
 * Enumerations that the binders and the client choose among: query modes, object kinds, user and
 * group actions, a group's type and scope, and the plug-in's failure names.
 */
namespace AutoMate.Plugins.ActiveDirectory.Actions
{
    public enum QueryType { ParsePath, QueryPath, Query }

    /// <summary>
    /// The client builds LDAP values from member names: Find lowercases these (User becomes user,
    /// Printer maps to printqueue), and CreateObject does the same with ObjectSlimType. Renaming a
    /// member changes what is searched or created.
    /// </summary>
    public enum ObjectType { User, Group, Computer, Contact, OrganizationalUnit, Printer }

    public enum ObjectSlimType { OrganizationalUnit, Computer, Contact }

    public enum UserAction { Enable, Disable, Move, ResetPassword }

    public enum GroupAction { AddUsers, RemoveUsers, Rename, Move }

    public enum GroupType { Security, Distribution }

    /// <summary>
    /// Values are those of the scope's bit in the group's groupType attribute
    /// </summary>
    public enum GroupScope { DomainLocal = 4, Global = 2, Universal = 8 }

    public enum ActiveDirectoryErrors
    {
        InvalidLDAP,
        Unauthorized,
        AccessDenied,
        ADObjectDoesNotExist,
        ADObjectAlreadyExist,
        InvalidFilter,
        ActiveDirectoryFailed
    }
}

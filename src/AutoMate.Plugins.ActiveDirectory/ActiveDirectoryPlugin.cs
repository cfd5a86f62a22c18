/*
 * A marker class whose assembly the host searches for binder types, plus empty activity classes
 * that runtimes name in their ActivityRuntime attribute as the activity they execute.
 */
namespace AutoMate.Plugins.ActiveDirectory
{
    /// <summary>
    /// The Active Directory plug-in: activities that create, find, change and delete objects in Active Directory
    /// </summary>
    public class ActiveDirectoryPlugin
    {
    }
}

namespace AutoMate.Plugins.ActiveDirectory.Activities.ActiveDirectory
{
    /// <summary>
    /// The host finds a runtime by these class names, so CreateUser on its command line means
    /// CreateUserActivity.
    /// </summary>
    public class CreateUserActivity { }
    public class CreateGroupActivity { }
    public class CreateObjectActivity { }
    public class ModifyUserActivity { }
    public class ModifyGroupActivity { }
    public class ObjectExistActivity { }
    public class DeleteObjectActivity { }
    public class MoveObjectActivity { }
    public class RenameObjectActivity { }
    public class GetObjectPropertyActivity { }
    public class SetObjectPropertyActivity { }
    public class GetObjectDatasetActivity { }
    public class GetGroupMembersActivity { }
    public class GetObjectPathActivity { }
    public class ListObjectPathActivity { }
}
